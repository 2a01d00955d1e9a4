/*
 * Runs one student's timed quiz and reports progress over Photon to the teacher. StartQuiz resets
 * per-question state through ResetQuiz, sets the countdown and loads the first question.
 * LoadQuestion fills both the desktop and Android widget sets, and the next and previous methods
 * move an index clamped to the question range. AnswerQuestion stores the choice in questionAnswers
 * and answerStates, which share that index with currentQuiz.questions, then recomputes points and
 * pushes status to every client and to QuizManager. EndQuiz, reached here from the timer, the
 * teacher's RPC or an already-passed finish time, freezes answering and sends a final result one
 * second later.
 */
using System.Collections;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using TMPro;
using UnityEngine;
using System.Linq;
using System.Text;
using Photon.Pun;
using Photon.Realtime;
using UnityEngine.UI;
using Microsoft.MixedReality.Toolkit.UI;
using UnityEngine.SceneManagement;

public class QuizTracker : MonoBehaviourPunCallbacks
{
    /// <summary>
    /// Assigned in Start, so it is null for callers that run earlier.
    /// </summary>
    public static QuizTracker instance;

    public GameObject quizTrackerPanel;
    public GameObject quizResultsPanel;

    [Space]
    public TextMeshPro timerText;
    public TextMeshProUGUI timerTextAndroid;
    [Space]
    public TextMeshPro questionNumberText;
    public TextMeshProUGUI questionNumberTextAndroid;
    /// <summary>
    /// Seconds left in the quiz; Update counts it down only while isQuizStarted is set.
    /// </summary>
    private float timer;
    [Space]
    public TextMeshPro questionHead;
    public TextMeshProUGUI questionHeadAndroid;
    [Space]
    public TextMeshPro questionPointValue;
    public TextMeshProUGUI questionPointValueAndroid;
    [Space]
    public List<QuizAnswerButton> quizAnswerButtons;
    public List<QuizAnswerButton> quizAnswerButtonsAndroid;

    [Space]
    public List<QuizQuestionStateItem> quizQuestionStateItems;

    [Space, HideInInspector]
    public Quiz currentQuiz;

    /// <summary>
    /// Per-question answered flag, indexed like currentQuiz.questions and reallocated by ResetQuiz;
    /// it drives navigation, the state strip and the teacher counts.
    /// </summary>
    public bool[] answerStates;

    [HideInInspector]
    public int points = 0;
    public int currentQuestionIDX = 0;

    bool canReturnToOldQuestions = false;
    bool isQuizStarted = false;

    /// <summary>
    /// Chosen answer per question index, or null while unanswered; scoring and web results are
    /// counted from this array.
    /// </summary>
    public Answer[] questionAnswers;

    public PhotonView pw;
    
    public GameObject nextQuestionButton, prevQuestionButton, nextQuestionButtonAndroid, prevQuestionButtonAndroid;
    bool canAnswer = false;

    [Header("Activate Quiz")]
    public GameObject activateQuizButton;
    public GameObject endQuizButton, endQuizButtonAndroid;
    public TextMeshPro resultsText;

    /// <summary>
    /// Set by EndQuiz and cleared by StartQuiz; while set, AnswerQuestion ignores input and status
    /// reports mark the student finished.
    /// </summary>
    private bool isFinished = false;

    void Start()
    {
        instance = this;

        isQuizStarted = false;
        nextQuestionButton.SetActive(true);
        prevQuestionButton.SetActive(true);
        nextQuestionButtonAndroid.SetActive(true);
        prevQuestionButtonAndroid.SetActive(true);

        UpdateTeacherPanel();
    }

    void Update() {
        if(isQuizStarted) {
            timer -= Time.deltaTime;
            // Example: 3725 seconds left formats as 01:02:05, and both platform timer labels get
            // the same text.
            System.TimeSpan ts = System.TimeSpan.FromSeconds(timer);
            timerText.text = string.Format("{0:D2}:{1:D2}:{2:D2}", ts.Hours, ts.Minutes, ts.Seconds);
            timerTextAndroid.text = string.Format("{0:D2}:{1:D2}:{2:D2}", ts.Hours, ts.Minutes, ts.Seconds);
        }
        
        // Clearing isQuizStarted here means EndQuiz runs only once per countdown.
        if(timer <= 0 && isQuizStarted == true) {
            EndQuiz();
            isQuizStarted = false;
        }
    }

    //////////// Update Teacher Panel Start //////////
    [PunRPC]
    public void RPC_StartStudentTimeTeacher(string studentName, float time, bool isFinished) {
        // Sent only to the master client, which passes the student's remaining time and finished
        // flag to the teacher panel.
        QuizTeacherPanel.instance.StartStudentTimer(studentName, time, isFinished);
    }

    public override void OnJoinedRoom()
    {
        base.OnJoinedRoom();
        Debug.Log("Joined room: " + PhotonNetwork.CurrentRoom.Name);
        // Re-publishes this student's status after joining so the teacher panel sees it.
        UpdateTeacherPanel();
    }
    //////////// Update Teacher Panel End //////////

    public void StartQuiz(int quizIDX) {
        // Arrays are reallocated first so their length matches the current quiz before any
        // question is shown.
        ResetQuiz();

        if(currentQuiz.isWithStartTime) {
            // Both strings are parsed with the current culture and converted to UTC so they
            // compare with UtcNow.
            System.DateTime startTime = System.DateTime.Parse(currentQuiz.start_time).ToUniversalTime();
            System.DateTime finishTime = System.DateTime.Parse(currentQuiz.finish_time).ToUniversalTime();

            var duration = finishTime - startTime;
            // The countdown runs to the fixed finish time, so a late start gets less time; a
            // finish time already passed ends the quiz at once without loading a question.
            timer = (float)(finishTime - System.DateTime.UtcNow).TotalSeconds;
            if(timer <= 0) {
                EndQuiz();
                return;
            }
        }
        else {
            // Quiz time is in minutes, so 15 gives 900 seconds.
            timer = currentQuiz.time * 60;
        }
        
        // Requires at least one question; the state strip below shows one item per question among
        // the first 20 slots and hides the rest.
        LoadQuestion(currentQuiz.questions[0]);
        for (int i = 0; i < 20; i++)
        {
            quizQuestionStateItems[i].gameObject.SetActive(i < currentQuiz.questions.Count);
        }

        // Tells the master client the starting time left, with the finished flag false.
        pw.RPC("RPC_StartStudentTimeTeacher", RpcTarget.MasterClient, PhotonNetwork.LocalPlayer.NickName, timer, false);

        isQuizStarted = true;
        isFinished = false;
    }

    public void LoadQuestion(Question question) {
        canAnswer = true;
        Debug.LogError($"currentQuiz.title: {currentQuiz.title} currentQuiz.questions.Count: {currentQuiz.questions.Count}");
        // In one-at-a-time mode Next appears only once the current question is answered; otherwise
        // it is shown whenever the index is in range.
        if(currentQuiz.one_question_at_a_time) {
            nextQuestionButton.SetActive(currentQuestionIDX < currentQuiz.questions.Count && answerStates[currentQuestionIDX]);
            nextQuestionButtonAndroid.SetActive(currentQuestionIDX < currentQuiz.questions.Count && answerStates[currentQuestionIDX]);
        }
        else {
            nextQuestionButton.SetActive(currentQuestionIDX < currentQuiz.questions.Count);
            nextQuestionButtonAndroid.SetActive(currentQuestionIDX < currentQuiz.questions.Count);
        }
        

        // Previous is shown when going back is allowed, and also on the first question.
        prevQuestionButton.SetActive(!currentQuiz.cant_go_back || currentQuestionIDX == 0);
        prevQuestionButtonAndroid.SetActive(!currentQuiz.cant_go_back || currentQuestionIDX == 0);

        

        questionHead.text = CleanText(question.questionHead);
        questionHeadAndroid.text = CleanText(question.questionHead);
        questionPointValue.text = $"Points: {question.point}";
        questionPointValueAndroid.text = $"Points: {question.point}";
        questionNumberText.text = $"Question: {currentQuestionIDX + 1}/{currentQuiz.questions.Count}";
        questionNumberTextAndroid.text = $"Question: {currentQuestionIDX + 1}/{currentQuiz.questions.Count}";
        
        // Shuffling reorders the question's own answer list, so each load of the question gets a
        // fresh order.
        if(currentQuiz.shuffle_answers) {
            question.answers = question.answers.OrderBy(x => Random.value).ToList();
        }

        //fill item with
        for (int i = 0; i < quizAnswerButtons.Count; i++)
        {
            // Buttons beyond the answer count are hidden and skipped; the rest get the answer's
            // title and object, which AnswerQuestion later receives.
            quizAnswerButtons[i].gameObject.SetActive(i < question.answers.Count);
            quizAnswerButtonsAndroid[i].gameObject.SetActive(i < question.answers.Count);
            if (i >= question.answers.Count)
            {
                continue;
            }
            quizAnswerButtons[i].answerTitle.text = question.answers[i].title;
            quizAnswerButtons[i].answer = question.answers[i];

            quizAnswerButtonsAndroid[i].answerTitleAndroid.text = question.answers[i].title;
            quizAnswerButtonsAndroid[i].answer = question.answers[i];
        }
    }

    public void LoadNextQuestion() {
        // In one-at-a-time mode Next does nothing until the current question is answered.
        if(currentQuiz.one_question_at_a_time && !answerStates[currentQuestionIDX]) {
            return;
        }

        // A stored answer also marks the question answered, keeping answerStates in step with
        // questionAnswers.
        if (questionAnswers[currentQuestionIDX] != null) {
            answerStates[currentQuestionIDX] = true;
        }

        currentQuestionIDX++;
        // Clamped at the last question: with 5 questions, moving past index 4 reloads index 4.
        currentQuestionIDX = Mathf.Clamp(currentQuestionIDX, 0, currentQuiz.questions.Count - 1);

        LoadQuestion(currentQuiz.questions[currentQuestionIDX]);

        //if there is already answer for this question load it from saved states
        Debug.LogError($"Question: {currentQuestionIDX}, answer: {questionAnswers[currentQuestionIDX]}");
        // Unanswered questions show every button in the default material; answered ones highlight
        // the stored choice.
        if (!answerStates[currentQuestionIDX]) {
            SwapMaterialsForAnswers();
        }else {
            if (questionAnswers[currentQuestionIDX] != null) {
                SwapMaterialsForAnswers(questionAnswers[currentQuestionIDX]);
            }
        }

    }

    public void LoadPreviousQuestion()
    {
        // Going back is blocked only when both one-at-a-time and no-return are set.
        if(currentQuiz.one_question_at_a_time && currentQuiz.cant_go_back) {
            return;
        }

        var answer = questionAnswers[currentQuestionIDX];
        
        currentQuestionIDX--;

        // Clamped at 0, so Previous on the first question reloads it.
        currentQuestionIDX = Mathf.Clamp(currentQuestionIDX, 0, currentQuiz.questions.Count - 1);

        LoadQuestion(currentQuiz.questions[currentQuestionIDX]);

        //if there is already answer for this question load it from saved states
        if(!answerStates[currentQuestionIDX]) {
            SwapMaterialsForAnswers();
        }else {
            if (questionAnswers[currentQuestionIDX] != null) {
                SwapMaterialsForAnswers(questionAnswers[currentQuestionIDX]);
            }
        }
        
    }

    string CleanText(string input) {
        // Strips tags with a lazy match, turns backslash escapes into characters, then trims:
        // "<b>Hi\n</b> " becomes "Hi".
        return Regex.Unescape(Regex.Replace(input, "<.*?>", string.Empty)).Trim();
    }

    void CalculatePoints() {
        // Adds the point value of each question whose stored answer is correct; unanswered and
        // wrong ones add nothing.
        int totalPoints = 0;
        for (int i = 0; i < questionAnswers.Length; i++)
        {
            if(questionAnswers[i] != null && questionAnswers[i].isTrue) {
                totalPoints += currentQuiz.questions[i].point;
            }
            
        }
        points = totalPoints;
    }

    public void AnswerQuestion(Answer answer) {
        // Ignored before any question is loaded and after the quiz ends.
        if(!canAnswer || isFinished) {
            return;
        }
        // A new choice overwrites any earlier one for this question, so points are recomputed in
        // full rather than incremented.
        answerStates[currentQuestionIDX] = true;

        questionAnswers[currentQuestionIDX] = answer;
        CalculatePoints();

        // Status goes to all clients and a non-final result to the web before the buttons are
        // restyled.
        UpdateTeacherPanel();
        SendQuizToWeb(false);
        SwapMaterialsForAnswers(answer);

        // After answering, Next is hidden only on the last question, and Previous on the first or
        // when going back is disallowed.
        nextQuestionButton.SetActive(currentQuestionIDX < currentQuiz.questions.Count - 1);
        prevQuestionButton.SetActive(currentQuestionIDX > 0 && !currentQuiz.cant_go_back);

        nextQuestionButtonAndroid.SetActive(currentQuestionIDX < currentQuiz.questions.Count - 1);
        prevQuestionButtonAndroid.SetActive(currentQuestionIDX > 0 && !currentQuiz.cant_go_back);
    }

    public void UpdateTeacherPanel() {
        int trueAnwsers = 0, falseAnwsers = 0;
        // Counts depend on answerStates being set only together with a stored answer, as
        // AnswerQuestion and LoadNextQuestion do.
        for (int i = 0; i < answerStates.Length; i++)
        {
            if(answerStates[i]) {
                if(questionAnswers[i].isTrue) {
                    trueAnwsers++;
                }else {
                    falseAnwsers++;
                }
            }
        }

        // Example: 10 questions with 6 right and 2 wrong report 2 empty.
        int emptyAnwsers = currentQuiz.questions.Count - (trueAnwsers + falseAnwsers);

        // Sent as strings to all clients, this one included.
        pw.RPC("RPC_UpdateStudentStatus", RpcTarget.All, PhotonNetwork.LocalPlayer.NickName, points.ToString(), trueAnwsers.ToString(), falseAnwsers.ToString(), emptyAnwsers.ToString(), isFinished);
    }

    [PunRPC]
    public void RPC_UpdateStudentStatus(string studentName, string points, string correctAnswers, string falseAnswers, string emptyAnswers, bool isFinished) {
        Debug.LogWarning("Updating Studens");
        // Runs on every client; each forwards the values to its own teacher panel instance.
        QuizTeacherPanel.instance.UpdateStudentStatus(studentName, points, correctAnswers, falseAnswers, emptyAnswers, isFinished);
    }


    public void OnActivateQuizScreens() {
        // Teacher side: swaps the activate button for the end buttons and opens the student panel
        // on every other client.
        activateQuizButton.SetActive(false);
        endQuizButton.SetActive(true);
        endQuizButtonAndroid.SetActive(true);
        pw.RPC("RPC_ActivateStartQuizScreen", RpcTarget.Others);
    }

    [PunRPC]
    public void RPC_ActivateStartQuizScreen() {
        Debug.LogError("Updating Studens");
        QuizPanelManager.instance.ActivateStudentPanel(true);
    }

    public void OnEndQuizTeacher() {
        activateQuizButton.SetActive(false);
        // Only the other clients end their quiz; the sender just hides its activate button.
        pw.RPC("RPC_EndQuizTeacher", RpcTarget.Others);
    }

    [PunRPC]
    public void RPC_EndQuizTeacher() {
        Debug.LogError("Ending Quiz as Teacher");
        // Receivers reset their teacher buttons and end their local quiz, which submits results.
        activateQuizButton.SetActive(true);
        endQuizButton.SetActive(false);
        endQuizButtonAndroid.SetActive(false);
        EndQuiz();
    }

    public void OnSetCurrentQuiz(int quizIdx) {
        // Sent to all, so the sender also resets and switches quiz.
        pw.RPC("RPC_SetCurrentQuiz", RpcTarget.All, quizIdx);
    }

    [PunRPC]
    public void RPC_SetCurrentQuiz(int quizIdx) {
        Debug.LogError($"Quiz IDX: {quizIdx}");
        // Progress is cleared before QuizManager switches to the quiz at the given index.
        ResetQuiz();
        QuizManager.instance.UpdateCurrentQuiz(quizIdx);
    }

    public void SwapMaterialsForAnswers(Answer selectedAnswer = null) {
        for (int i = 0; i < quizAnswerButtons.Count; i++) {
            QuizAnswerButton quizButton = quizAnswerButtons[i];
            // On Android the matching button from its own set is styled instead.
            if(GlobalVariables.instance.isAndroid) {
                quizButton = quizAnswerButtonsAndroid[i];
            }
            
            if (selectedAnswer == null) {
                quizButton.SwapMaterial(0);
                Debug.LogError("loadNextQuestion");
            }
            else {
                Debug.LogError($"{quizButton.answer.title}: {quizButton.answer.isTrue}");
                // Only the button holding the selected answer gets material 1; all others revert
                // to 0.
                if(quizButton.answer == selectedAnswer) {
                    quizButton.SwapMaterial(1);
                }else {
                    quizButton.SwapMaterial(0);
                }
            }
        }

        // State items only ever switch to the answered material here; ResetQuiz returns them to
        // the default.
        for (int i = 0; i < quizQuestionStateItems.Count; i++) {
            QuizQuestionStateItem stateItem = quizQuestionStateItems[i];
            if (i < answerStates.Length && answerStates[i]) {
                stateItem.SwapMaterial(1);
            }
        }
        
    }

    public void EndQuiz() {
        // A last non-final snapshot is sent before answering is frozen and the results panel
        // replaces the tracker.
        SendQuizToWeb(false);
        quizTrackerPanel.SetActive(false);
        quizResultsPanel.SetActive(true);
        int trueAnwsers = 0, falseAnwsers = 0;
        foreach (var answer in questionAnswers)
        {
            if(answer != null) {
                if(answer.isTrue) {
                    trueAnwsers++;
                }else {
                    falseAnwsers++;
                }
            }
        }
        
        CalculatePoints();
        isFinished = true;
        isQuizStarted = false;
        // Shows question count, correct, wrong and score in the results panel.
        resultsText.text = $"<color=yellow>Questions:</color> {currentQuiz.questions.Count}\n"
                         + $"<color=green>Corrent:</color> {trueAnwsers}\n" 
                         + $"<color=red>Wrong:</color> {falseAnwsers}\n" 
                         + $"<color=blue>Score:</color> {points}";

        
        StartCoroutine(SendQuizFinalResultDelayRoutine());
    }

    IEnumerator SendQuizFinalResultDelayRoutine() {
        // Waits one second, then sends the final web result, a finished status and the remaining
        // time to the master client.
        yield return new WaitForSeconds(1);
        
        SendQuizToWeb(true);
        UpdateTeacherPanel();
        pw.RPC("RPC_StartStudentTimeTeacher", RpcTarget.MasterClient, PhotonNetwork.LocalPlayer.NickName, timer, true);
    }

    public void SendQuizToWeb(bool isFinal) {
        int trueAnwsers = 0, falseAnwsers = 0;
        // Counts come from questionAnswers, so only stored choices are counted.
        foreach (var answer in questionAnswers)
        {
            if(answer != null) {
                if(answer.isTrue) {
                    trueAnwsers++;
                }else {
                    falseAnwsers++;
                }
            }
        }
        // The player name is the value saved under "name" at login.
        QuizManager.instance.SendQuizResultsToWeb(PlayerPrefs.GetString("name"), points, trueAnwsers, falseAnwsers, isFinal);
    }

    public void ResetQuiz() {
        currentQuestionIDX = 0;
        points = 0;
        // Both arrays are sized from currentQuiz, which must already be set.
        questionAnswers = new Answer[currentQuiz.questions.Count];
        answerStates = new bool[currentQuiz.questions.Count];

        for (int i = 0; i < quizQuestionStateItems.Count; i++)
        {
            quizQuestionStateItems[i].SwapMaterial(0);
        }

        // Clears answer highlights as well as the question state strip.
        SwapMaterialsForAnswers();
    }

    public override void OnDisconnected(DisconnectCause cause)
    {
        Debug.Log($"Disconnected from Photon. Reason: {cause}");

        // Any Photon disconnect sends the player back through LoadLoginSceneManager.
        LoadLoginSceneManager.instance.DisconnectAndLoadScene(false, false);
    }
}
