/*
 * Row in the teacher's results list showing one student's name, points and answer counts, with a
 * marker for whether they finished.
 */
using TMPro;
using UnityEngine;

public class QuizStudentItem : MonoBehaviour
{
    public TextMeshPro studentNameText;
    public TextMeshPro pointsText;
    public TextMeshPro correctAnswerCountText;
    public TextMeshPro falseAnswerCountText;
    public TextMeshPro emptyAnswerCountText;
    /// <summary>
    /// Copy of the last finished state passed to UpdateStudent.
    /// </summary>
    [HideInInspector]
    public bool isFinished;
    [HideInInspector]
    public float finishedIn;
    public GameObject finishedObject;

    /// <summary>
    /// All values arrive as ready-made strings and are shown as given; finishedObject's visibility
    /// mirrors isFinished, and finishedIn resets to 0 when omitted.
    /// </summary>
    public void UpdateStudent(string name, string points, string correctAnswers, string falseAnswers, string emptyAnswers, bool isFinished, float finishedIn = 0)
    {
        Debug.LogError("Updating student with name: " + name);
        studentNameText.text = name;
        Debug.LogError("Updating points: " + points);
        pointsText.text = points;
        Debug.LogError("Updating correct answers: " + correctAnswers);
        correctAnswerCountText.text = correctAnswers;
        Debug.LogError("Updating false answers: " + falseAnswers);
        falseAnswerCountText.text = falseAnswers;
        Debug.LogError("Updating empty answers: " + emptyAnswers);
        emptyAnswerCountText.text = emptyAnswers;
        finishedObject.SetActive(isFinished);
        this.isFinished = isFinished;
        this.finishedIn = finishedIn;
    }
}
