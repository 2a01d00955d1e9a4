/*
 * One leaderboard row showing rank, name, score and elapsed time. StartTimer sets a countdown
 * value and whether it runs. While it runs, Update subtracts frame time and shows the elapsed time
 * as the quiz length (time * 60 seconds) minus the seconds remaining.
 */
using System;
using TMPro;
using UnityEngine;

public class QuizLeaderboardItem : MonoBehaviour
{
    public TextMeshPro order;
    public TextMeshPro studentName;
    public TextMeshPro score;
    public TextMeshPro finishedIn;

    public GameObject finishedInObject;

    private bool isFinished = false;

    private bool hasStarted = false;

    /// <summary>
    /// Seconds remaining, from which elapsed time is derived. For example, a quiz time of 10 gives
    /// 600, so with 510 remaining the row shows 00:01:30.
    /// </summary>
    private float timer;

    

    // Start is called once before the first execution of Update after the MonoBehaviour is created
    void Start()
    {
        // Start runs before the first Update, so if StartTimer is called right after instantiation
        // and before Start, its running flag is cleared here.
        isFinished = false;
        hasStarted = false;
    }

    // Update is called once per frame
    void Update()
    {
        // Only subtract time when time is running.
        if (hasStarted)
        {
            timer -= Time.deltaTime;
            TimeSpan timeSpan = TimeSpan.FromSeconds((QuizTracker.instance.currentQuiz.time * 60) - timer);

            if (isFinished)
            {
                finishedIn.text = string.Format("{0:D2}:{1:D2}:{2:D2}", timeSpan.Hours, timeSpan.Minutes, timeSpan.Seconds);
            }
            else
            {
                // Update the text element continuously.
                finishedIn.text = string.Format("{0:D2}:{1:D2}:{2:D2}", timeSpan.Hours, timeSpan.Minutes, timeSpan.Seconds);
            }
        }
    }

    public void UpdateText(string newOrder, string newStudentName, string newScore, bool isFinished)
    {
        order.text = newOrder;
        studentName.text = newStudentName;
        score.text = newScore;
        // The time cell is switched on for every row, and the value shown comes from the current
        // timer whether or not the student has finished.
        finishedInObject.SetActive(true);

        TimeSpan timeSpan = TimeSpan.FromSeconds((QuizTracker.instance.currentQuiz.time * 60) - timer);

        if (isFinished)
        {
            
            finishedIn.text = string.Format("{0:D2}:{1:D2}:{2:D2}", timeSpan.Hours, timeSpan.Minutes, timeSpan.Seconds);
        }
        else
        {
            finishedIn.text = string.Format("{0:D2}:{1:D2}:{2:D2}", timeSpan.Hours, timeSpan.Minutes, timeSpan.Seconds);
        }
    }

    public void StartTimer(float duration, bool isFinished)
    {
        // A finished row gets a fixed timer, so its time stops changing in Update.
        hasStarted = !isFinished;
        timer = duration;
        this.isFinished = isFinished;
    }


}
