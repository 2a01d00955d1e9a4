/*
 * Loads quizzes for the current lesson and hands the chosen one to the quiz runner. Start either
 * requests the lesson's quizzes from the server, where ParseQuizzes replaces the quizzes list and
 * refreshes QuizList, or, when GlobalVariables is missing or serverless, refreshes QuizList
 * straight from the inspector-set list. UpdateCurrentQuiz records the selected index and fills the
 * start panel, and OnStartQuiz then passes quizzes[currentQuizID] to QuizTracker. Quiz, Question
 * and Answer are the serializable shapes the JSON is read into, and SendQuizResultsToWeb posts
 * per-question or final scores as a form.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.Networking;
using TMPro;
using System;

[System.Serializable]
public class Quiz
{
    public int id;
    public string title;
    /// <summary>
    /// Length of the quiz; UpdateCurrentQuiz multiplies it by 60 to get seconds, so 45 shows as
    /// 00:45:00.
    /// </summary>
    public int time;
    public List<Question> questions;
    public bool shuffle_answers;
    public bool one_question_at_a_time;
    public bool cant_go_back;
    public bool isWithStartTime;
    public string start_time;
    public string finish_time;

    public Quiz(int id, string title, int time, List<Question> questions, bool shuffle_answers, bool one_question_at_a_time, bool cant_go_back, string start_time = "", string finish_time = "")
    {
        this.id = id;
        this.title = title;
        this.time = time;
        this.questions = questions;
        this.shuffle_answers = shuffle_answers;
        this.one_question_at_a_time = one_question_at_a_time;
        this.cant_go_back = cant_go_back;
        // True whenever start_time differs from its default argument.
        this.isWithStartTime = start_time != "";
        this.start_time = start_time;
        this.finish_time = finish_time;
    }
}

[System.Serializable]
public class QuizListWrapper
{
    /// <summary>
    /// Holds the quizzes under a 'quizzes' key so that ParseQuizzes can read the server's top-level
    /// JSON array through it.
    /// </summary>
    public List<Quiz> quizzes;
}

[System.Serializable]
public class Question
{
    public string questionHead;
    public List<Answer> answers;
    public int point;

    public Question(string questionHead, List<Answer> answers, int point)
    {
        this.questionHead = questionHead;
        this.answers = answers;
        this.point = point;
    }
}

[System.Serializable]
public class Answer
{
    public string title;
    public bool isTrue;

    public Answer(string title, bool isTrue)
    {
        this.title = title;
        this.isTrue = isTrue;
    }
}


public class QuizManager : MonoBehaviour
{
    /// <summary>
    /// Set in Start, so it is null for any caller that runs before this component starts.
    /// </summary>
    public static QuizManager instance;
    public List<Quiz> quizzes;

    /// <summary>
    /// Position in quizzes, not a quiz id; set by UpdateCurrentQuiz and read by OnStartQuiz.
    /// </summary>
    public int currentQuizID;

    public TextMeshPro startQuizTitle;
    public TextMeshPro startQuizDescription;

    private void Start()
	{
        instance = this;
        // The request is asynchronous, so in this branch the quiz list is refreshed later by
        // ParseQuizzes rather than here.
        if(GlobalVariables.instance != null && !GlobalVariables.instance.isServerless)
			GetQuizzesFromWeb();
		else
			QuizList.instance.UpdateQuizList();
		currentQuizID = 0;
	}

	public void GetQuizzesFromWeb()
	{
        StartCoroutine(QuizWebRequestRoutine(LessonBucket.instance.currentLessonID));
    }

	public IEnumerator QuizWebRequestRoutine(string courseId)
	{
		// No separator is added before the course id, so serverURL must already end with one for
		// the id to form its own path segment.
		string url = GlobalVariables.serverURL + courseId + "/quizzes";

		using (UnityWebRequest request = UnityWebRequest.Get(url))
		{
			yield return request.SendWebRequest();

			// On failure only an error is logged; quizzes keeps its previous contents and QuizList
			// is not refreshed.
			if (request.result == UnityWebRequest.Result.ConnectionError || request.result == UnityWebRequest.Result.ProtocolError)
			{
				Debug.LogError("Error fetching quizzes: " + request.error);
			}
			else
			{
				string jsonResult = request.downloadHandler.text;
				Debug.Log("Received JSON: " + jsonResult); 
				ParseQuizzes(jsonResult);
			}
		}
	}

    public void SendQuizResultsToWeb(string name, int point, int trueCount, int falseCount, bool isFinal)
    {
		// Per-question and final results go to different endpoints; only the final post carries
		// quizId and courseId.
		string endpoint = isFinal ? "quizFinalResult" : "quizQuestionResult";

		string url = GlobalVariables.serverURL + endpoint;

        WWWForm form = new WWWForm();
        form.AddField("studentName", name);
        form.AddField("points", point);
        form.AddField("trueCount", trueCount);
        form.AddField("falseCount", falseCount);
        Debug.Log($"Form Data: name={name}, points={point}");

		if (isFinal)
		{
			// Reads the quiz QuizTracker is running, so a final post needs OnStartQuiz to have set
			// currentQuiz first.
			form.AddField("quizId", QuizTracker.instance.currentQuiz.id);
			form.AddField("courseId", LessonBucket.instance.currentLessonID);
            Debug.Log($"Form Data Final: quizId={QuizTracker.instance.currentQuiz.id}, courseId={LessonBucket.instance.currentLessonID}");
		}

        UnityWebRequest request = UnityWebRequest.Post(url, form);
        // The post runs as a coroutine on this component, so it stops if this object is disabled
        // or destroyed before the reply arrives.
        StartCoroutine(SendRequestCoroutine(request));
    }

    private IEnumerator SendRequestCoroutine(UnityWebRequest request)
    {
        yield return request.SendWebRequest();

        if (request.result == UnityWebRequest.Result.ConnectionError || request.result == UnityWebRequest.Result.ProtocolError)
        {
            Debug.LogError("Error sending quiz results: " + request.error);
        }
        else
        {
            Debug.Log("Quiz results sent successfully: " + request.downloadHandler.text);
        }
    }


    private void ParseQuizzes(string json)
    {
        // JsonUtility cannot read a bare JSON array, so the server's array is wrapped as the
        // 'quizzes' field of QuizListWrapper.
        string jsonToParse = "{\"quizzes\":" + json + "}";
        QuizListWrapper quizListWrapper = JsonUtility.FromJson<QuizListWrapper>(jsonToParse);
        quizzes = quizListWrapper.quizzes;

		// QuizList may not exist yet when the reply arrives, so it is refreshed only if present.
		if (QuizList.instance != null)
			QuizList.instance.UpdateQuizList();
		
        Debug.Log($"Loaded {quizzes.Count} quizzes.");
        if (quizzes.Count > 0)
            DebugLogQuiz(quizzes[0]);
    }

    public void DebugLogQuiz(Quiz quiz)
    {
        Debug.LogError($"Quiz ID: {quiz.id}");
        Debug.LogError($"Quiz Title: {quiz.title}");
        Debug.LogError($"Quiz Time (seconds): {quiz.time}");
        // questions may be null after parsing, so the count falls back to 0.
        Debug.LogError($"Number of Questions: {quiz.questions?.Count ?? 0}");
        Debug.LogError($"Shuffle Answers: {quiz.shuffle_answers}");
        Debug.LogError($"One Question at a Time: {quiz.one_question_at_a_time}");
        Debug.LogError($"Cannot Go Back: {quiz.cant_go_back}");
        Debug.LogError($"Is With Start Time: {quiz.isWithStartTime}");
        Debug.LogError($"Start Time: {quiz.start_time}");
        Debug.LogError($"Finish Time: {quiz.finish_time}");

        Debug.LogError("Questions:");
        if (quiz.questions != null && quiz.questions.Count > 0)
        {
            for (int i = 0; i < quiz.questions.Count; i++)
            {
                Debug.LogError($"- Question {i + 1}: {quiz.questions[i]}");
            }
        }
        else
        {
            Debug.LogError("- No questions available");
        }
    }

    public void OnStartQuiz() 
    {
        if (GlobalVariables.instance != null && GlobalVariables.instance.isAndroid)
        {
            AndroidUIManager.instance.ToggleMenu(3);
        }
        else
        {
            QuizTracker.instance.quizTrackerPanel.SetActive(true);
        }
        // currentQuizID must be a valid index into quizzes, normally set by UpdateCurrentQuiz when
        // a quiz is picked.
        QuizTracker.instance.currentQuiz = quizzes[currentQuizID];
        QuizTracker.instance.StartQuiz(currentQuizID);
    }
	
    public void OnCheckAnswers() 
    {
    }

    public void OnSendResults() 
    {
		
    }

    internal void UpdateCurrentQuiz(int quizIdx)
    {
        currentQuizID = quizIdx;
        startQuizTitle.text = quizzes[quizIdx].title;

        // time is taken as minutes: 90 becomes 5400 seconds and is shown as 01:30:00.
        TimeSpan ts = TimeSpan.FromSeconds(quizzes[quizIdx].time*60);

        // Hours, minutes, seconds vb.
        string formatted = $"{ts.Hours:D2}:{ts.Minutes:D2}:{ts.Seconds:D2}";
        startQuizDescription.text = $"Questions: {quizzes[quizIdx].questions.Count}\nDuration: {formatted}";
    }
}
