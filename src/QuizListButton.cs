/*
 * Opens the quiz at quizIdx: makes it the tracker's current quiz, switches from the quiz list
 * panel to the teacher panel and reloads the student list.
 */
using UnityEngine;

public class QuizListButton : MonoBehaviour
{
    public int quizIdx;
    public TMPro.TextMeshPro quizName;


    [Header("Android Only")]
    public AndroidUIManager androidUIManager;
    public TMPro.TextMeshProUGUI quizNameAndroid;
    public void OnSelecrQuiz(){
        QuizTracker.instance.currentQuiz = QuizManager.instance.quizzes[quizIdx]; 
        QuizTracker.instance.OnSetCurrentQuiz(quizIdx);


        AndroidUIManager.instance.ToggleMenu(2);
        QuizPanelManager.instance.quizListPanel.SetActive(false);
        QuizPanelManager.instance.teacherPanel.SetActive(true);
        QuizTeacherPanel.instance.LoadCurrentStudents(true);
    }
}
