/*
 * Keeps the teacher's record of students in a room and shows it as paged rows, a points
 * leaderboard with countdown timers, and an average score. UpdateStudentStatus takes incoming
 * results: it inserts or updates a Student by name, toggles the start and end buttons once all
 * non-teacher entries have finished, then redraws the rows, leaderboard and page buttons.
 * StartStudentTimer stores a timer per student so later leaderboard redraws can resume it. The
 * master client can also drop a student and broadcast Reject, on which the client with that
 * nickname leaves the room.
 */
using Photon.Pun;
using Photon.Realtime;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;

/// <summary>
/// One participant's latest results, kept as the strings they arrive in and matched by studentName
/// everywhere.
/// </summary>
public class Student {
    public string studentName;
    public string points;
    public string correctAnswers;
    public string falseAnswers;
    public string emptyAnswers;
    public bool isFinished;
	public bool isTeacher;
    public float finishedIn;
    /// <summary>
    /// timeLeft is the remaining time when the timer was last set and timeSetAt the Time.time of
    /// that moment, letting UpdateLeaderboard work out what is left now.
    /// </summary>
    public float timeLeft, timeSetAt;
    /// <summary>
    /// Starts true, so the leaderboard shows timeLeft unchanged until StartStudentTimer records a
    /// running timer.
    /// </summary>
    public bool timeFinished = true;

    public Student(string studentName, string points, string correctAnswers, string falseAnswers, string emptyAnswers, bool isFinished, bool isTeacher, float finishedIn = 0)
    {
        this.studentName = studentName;
        this.points = points;
        this.correctAnswers = correctAnswers;
        this.falseAnswers = falseAnswers;
        this.emptyAnswers = emptyAnswers;
        this.isFinished = isFinished;
        this.finishedIn = finishedIn;
		this.isTeacher = isTeacher;
    }

    /// <summary>
    /// Leaves isTeacher and the timer fields as they were; finishedIn resets to 0 unless given.
    /// </summary>
    public void UpdateStudent(string studentName, string points, string correctAnswers, string falseAnswers, string emptyAnswers, bool isFinished, float finishedIn = 0)
    {
        this.studentName = studentName;
        this.points = points;
        this.correctAnswers = correctAnswers;
        this.falseAnswers = falseAnswers;
        this.emptyAnswers = emptyAnswers;
        this.isFinished = isFinished;
        this.finishedIn = finishedIn;
    }
}


public class QuizTeacherPanel : MonoBehaviourPunCallbacks
{
    public static QuizTeacherPanel instance;

    public List<QuizStudentItem> quizStudentItems;
    public List<QuizLeaderboardItem> quizLeaderboardItems;

    public TextMeshPro averageScoreText;
    public GameObject startButton;
    public GameObject endButton;
    
    /// <summary>
    /// Zero-based page of student rows; ChangeStudentPageIndex keeps it between 0 and
    /// (students.Count - 1) / 4.
    /// </summary>
    public int pageIndex;

    public List<Student> students;

    [HideInInspector]
    public int finishedStudentCount;

    public GameObject nextPageButton;
    public GameObject previousPageButton;

    /// <summary>
    /// ChangeAverageScoreCalculationMode casts ints to these values, so 0 is ArithmeticMean up to 4
    /// for BellCurve, in this order.
    /// </summary>
    public enum AverageMode
    {
        ArithmeticMean,
        GeometricMean,
        HarmonicMean,
        Median,
        BellCurve
    }

    [HideInInspector]
    public AverageMode calculationMode = AverageMode.ArithmeticMean; // Varsayılan mod

    void Start()
    {
        students = new List<Student>();
        instance = this;
        pageIndex = 0;
        finishedStudentCount = 0;
    }

    public void UpdateStudentStatus(string studentName, string points, string correctAnswers, string falseAnswers, string emptyAnswers, bool isFinished)
    {
        Debug.LogError($"Called by RPC");
        Debug.LogError(studentName);
        // Students are keyed by name alone, so two players with the same name share one entry.
        var studentResult = students.Find(item => item.studentName == studentName);

        if (studentResult != null)
        {
            studentResult.UpdateStudent(studentName, points, correctAnswers, falseAnswers, emptyAnswers, isFinished);
            Debug.LogError("found student");
        }
        else // First student is Teacher
        {
            // students.Count <= 0 holds only for the first entry ever added, so that entry is the
            // one the leaderboard, the average and the finish check treat as teacher.
            students.Add(new Student(studentName, points, correctAnswers, falseAnswers, emptyAnswers, isFinished, students.Count <= 0));
        }
		
		

		
		// Only a finishing update recomputes the buttons: start shows and end hides once every
		// entry is finished or the teacher; teacher plus A finished and B not gives false, so end
		// stays visible.
		if(isFinished)
		{
			bool isPointsSent = true;
            foreach (var item in students)
            {
                isPointsSent &= item.isFinished || item.isTeacher;
            }
            startButton.SetActive(isPointsSent);
            endButton.SetActive(!isPointsSent);
		}

		LoadCurrentStudents();
        UpdateLeaderboard();
		
		// Pages are counted in groups of four: 9 students give (9 - 1) / 4 = 2, so pages 0 to 2;
		// an empty list gives 0.
		int maxPageIndex = Mathf.Max(0, (students.Count - 1) / 4);
        previousPageButton.SetActive(pageIndex > 0);
        nextPageButton.SetActive(pageIndex < maxPageIndex);
    }

    public void LoadCurrentStudents(bool isReset = false)
    {
        //find index of first element we will show
        int pageItemCount = quizStudentItems.Count - 1;
        // Slot 0 of quizStudentItems is never filled; with five slots a page holds four rows and
        // page 1 starts from firstIndex 4.
        int firstIndex = (pageIndex * pageItemCount);
        //load pageItemCount items after firstIndex
        for (int i = 1; i < quizStudentItems.Count; i++)
        {
            // Because i starts at 1, page 0 shows students[1] to students[4], and students[0], the
            // first entry added, gets no row.
            int elementIdx = firstIndex + i;
            if (elementIdx < students.Count)
            {
                var student = students[elementIdx];
                if (student != null)
                {
                    quizStudentItems[i].gameObject.SetActive(true);
                    // A reset shows each name with zeroed counts without changing the stored
                    // Student values.
                    if (isReset)
                    {
                        quizStudentItems[i].UpdateStudent(student.studentName, "0", "0", "0", "0", false, 0);
                    }
                    else
                    {
                        quizStudentItems[i].UpdateStudent(student.studentName, student.points, student.correctAnswers, student.falseAnswers, student.emptyAnswers, student.isFinished);
                    }
                }
                else
                {
                    quizStudentItems[i].gameObject.SetActive(false);
                }
            }
            else
            {
                quizStudentItems[i].gameObject.SetActive(false);
            }
        }
		
		UpdateLeaderboard();
		
        int maxPageIndex = Mathf.Max(0, (students.Count - 1) / 4);
        previousPageButton.SetActive(pageIndex > 0);
        nextPageButton.SetActive(pageIndex < maxPageIndex);
    }

    public void ChangeStudentPageIndex(bool isIncrement)
    {
        Debug.LogError($"Page Index Before: {pageIndex}");
        pageIndex += isIncrement ? 1 : -1;
        Debug.LogError($"Page Index After: {pageIndex}");
        int maxPageIndex = Mathf.Max(0, (students.Count - 1) / 4);
        pageIndex = Mathf.Clamp(pageIndex, 0, maxPageIndex);
        Debug.LogError($"Page Index Clamp: {pageIndex}");

        LoadCurrentStudents();
        previousPageButton.SetActive(pageIndex > 0);
        nextPageButton.SetActive(pageIndex < maxPageIndex);
    }

    public void UpdateLeaderboard()
    {
        // Rows are limited by the available items, the known students and the room's player count
        // including this client.
        int maxIndex = Mathf.Min(quizLeaderboardItems.Count, students.Count, PhotonNetwork.PlayerListOthers.Length + 1);
        // Teacher entries sort first, then points from high to low, with points that do not parse
        // counted as 0.
        var ranked = students.OrderByDescending(s => s.isTeacher).ThenByDescending(s => int.TryParse(s.points, out int p) ? p : 0).ToList();

        // Starting at 1 skips ranked[0], the teacher when present, so rank labels begin at 1:
        // teacher, A 50 and B 80 show B as 1 and A as 2.
        for (int i = 1; i < quizLeaderboardItems.Count; i++)
        {
            var item = quizLeaderboardItems[i];

            if (i < maxIndex)
            {
                var student = ranked[i];
                if (student != null)
                {
                    item.gameObject.SetActive(true);
                    // A running timer resumes from the elapsed time: timeLeft 60 set at Time.time
                    // 100 and redrawn at 130 starts from 30.
                    item.StartTimer(student.timeFinished ? student.timeLeft : student.timeLeft - (Time.time - student.timeSetAt), student.timeFinished);
                    item.UpdateText(i.ToString(),
                       student.studentName,
                       student.points,
                       student.isFinished);
                }
                else
                {
                    item.gameObject.SetActive(false);
                }
            }
            else
            {
                item.gameObject.SetActive(false);
            }
        }
    }


    public void StartStudentTimer(string studentName, float time, bool isFinished)
    {
        // Both lookups expect the name to be in students already and shown on a leaderboard row,
        // whose displayed name text is what is matched.
        var leaderboardItem = quizLeaderboardItems.Find(item => item.studentName.text == studentName);
        var student = students.Find(item => item.studentName == studentName);
        (student.timeLeft, student.timeSetAt, student.timeFinished) = (time, Time.time, isFinished);

        leaderboardItem.StartTimer(time, isFinished);
    }

    public void ChangeAverageScoreCalculationMode(int mode)
    {
        // An int outside 0 to 4 is stored as is and reaches the default case in
        // UpdateAverageScore.
        calculationMode = (AverageMode)mode;
    }

    public void UpdateAverageScore()
    {
        List<int> studentScores = new List<int>();
        float totalScore = 0;

        // Map Student
        foreach (var student in students)
        {
			if(!student.isTeacher)//skip Teacher
			{
				// Points that do not parse as an integer are left out of both the list and the
				// total.
				if (int.TryParse(student.points, out int score))
				{
					studentScores.Add(score);
					totalScore += score;
					Debug.LogError($"{student.studentName} - Points: {score}");
				}
				else
				{
					Debug.LogWarning($"Invalid score for student: {student.studentName}");
				}
			}
        }

        // Check if there are valid scores
		float averageScore = 0f;
        int scoreCount = studentScores.Count;

        if (scoreCount == 0)
        {
            Debug.LogWarning("No valid scores available to calculate the average.");
            // Returning early leaves averageScoreText showing its previous value.
            return;
        }

        // Calculate the average based on the selected mode
        switch (calculationMode)
        {
            case AverageMode.ArithmeticMean:
                averageScore = totalScore / scoreCount;
                break;

            case AverageMode.GeometricMean:
                // Each score is raised to 1/n before multiplying: scores 4 and 9 give 2 * 3 = 6. A
                // zero score gives 0, and a NaN from a negative score also fails the > 0 test and
                // gives 0.
                float product = studentScores.Aggregate(1f, (acc, score) => acc * Mathf.Pow(score, 1f / scoreCount));
                averageScore = product > 0 ? product : 0;
                break;

            case AverageMode.HarmonicMean:
                // Scores 2 and 6 give 2 / (0.5 + 0.1667) = 3; a score of 0 makes the sum infinite,
                // so the result is 0.
                float reciprocalSum = studentScores.Sum(s => 1f / s);
                averageScore = reciprocalSum > 0 ? scoreCount / reciprocalSum : 0;
                break;

            case AverageMode.Median:
                studentScores.Sort();
                // Even counts average the two middle values: sorted 3, 7, 8, 10 gives (7 + 8) / 2
                // = 7.5.
                averageScore = (scoreCount % 2 == 0)
                    ? (studentScores[scoreCount / 2 - 1] + studentScores[scoreCount / 2]) / 2.0f
                    : studentScores[scoreCount / 2];
                break;

            case AverageMode.BellCurve:
                averageScore = ApplyBellCurve(studentScores);
                break;

            // For an unknown mode averageScore stays 0 and 0.00 is shown.
            default:
                Debug.LogWarning("Unsupported Average Mode");
                break;
        }

        averageScoreText.text = $"{averageScore:F2}";
    }

    /// <summary>
    /// Adjusts individual scores to follow a bell curve distribution and calculates the average.
    /// </summary>
    private float ApplyBellCurve(List<int> scores)
    {
        // Calculate the mean and standard deviation
        float mean = (float)scores.Average();
        // Population standard deviation, dividing by the count: scores 2 and 4 give mean 3 and
        // deviation 1.
        float stdDev = Mathf.Sqrt(scores.Sum(score => Mathf.Pow(score - mean, 2)) / scores.Count);

        if (stdDev == 0)
        {
            Debug.LogWarning("Standard deviation is zero; all scores are identical.");
            return mean; // No adjustment needed if all scores are identical
        }

        // Adjust scores to fit a normal distribution
        var adjustedScores = new List<float>();
        foreach (int score in scores)
        {
            float zScore = (score - mean) / stdDev;
            // mean + zScore * stdDev gives back the score itself, e.g. 4 with mean 3 and deviation
            // 1 gives z 1 and then 4, so the returned average equals mean.
            float adjustedScore = mean + (zScore * stdDev);
            adjustedScores.Add(adjustedScore);
        }

        // Return the average of the adjusted scores
        return adjustedScores.Average();
    }

    public void KickPlayerByNickname(string nickname)
    {
        // Removal and the kick broadcast happen only on the master client; any other caller just
        // gets a log.
        if (!PhotonNetwork.IsMasterClient)
        {
            Debug.LogError("Only the Master Client can kick players.");
            return;
        }

        Player playerToKick = null;

        // Find the player with the specific nickname
        foreach (Player player in PhotonNetwork.PlayerList)
        {
            // Only the first player with this nickname is taken.
            if (player.NickName == nickname)
            {
                playerToKick = player;
                break;
            }
        }

        if (playerToKick == null)
        {
            Debug.LogError($"No player with the nickname '{nickname}' found in the room.");
            return;
        }

        Student studentToRemove = students.Find(student => student.studentName == nickname);
        if (studentToRemove != null)
        {
            students.Remove(studentToRemove);
        }

        LoadCurrentStudents();

        // Kick the player
        photonView.RPC(nameof(Reject),RpcTarget.All, playerToKick, nickname);
    }

    [PunRPC]
    private void Reject(Player player, string nickname)
    {
        // The check is by nickname alone, so every client that shares the kicked name leaves as
        // well.
        if (PhotonNetwork.LocalPlayer.NickName == nickname)
        {
            Debug.LogError($"Player '{nickname}' has been kicked out of the room.");
            Debug.LogError("GameManager Loaded");
            PhotonNetwork.LeaveRoom(); // Leave the room as the kicked player
            PhotonNetwork.LoadLevel(1);
        }
    }
}
