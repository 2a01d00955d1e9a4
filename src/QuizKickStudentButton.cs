/*
 * Asks QuizTeacherPanel to kick the student named on this label.
 */
using TMPro;
using UnityEngine;

public class QuizKickStudentButton : MonoBehaviour
{
    public TextMeshPro nameHolder;

    public void OnKick(){
        QuizTeacherPanel.instance.KickPlayerByNickname(nameHolder.text);
    }
}
