/*
 * Builds the quiz part of a class scene on top of ClassRoomParts, wiring four roots: an
 * AndroidUIManager with four menu panels, a QuizTeacherPanel, a QuizTracker and a QuizManager. The
 * teacher panel is built first, then the tracker, which shares its start and end buttons with it.
 * After that comes the quiz manager, whose panel manager points back at the teacher panel and the
 * tracker's results panel. Answers and quiz list buttons are made twice, as a TextMeshPro version
 * with an Interactable and an Android version with a Button and TextMeshProUGUI, and are stored in
 * parallel lists.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.MixedReality.Toolkit.UI;
using Photon.Pun;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Start
{
    public static partial class Scenes
    {
        // The quiz, in a class scene: the teacher's quiz list and panel (each student's progress
        // by pages, the leaderboard, the average), the students' start screen, questions and
        // results, and the copies the Android menu holds.
        static void QuizScene()
        {
            Camera();
            ClassRoomParts();
            // The materials and colors match by index: 0 for unanswered (white) and 1 for answered
            // (green). Every hologram answer and question state shares this material list, and
            // every Android answer shares the color list.
            var materials = new List<Material> { new Material((Shader)null) { name = "Unanswered" }, new Material((Shader)null) { name = "Answered" } };
            var colors = new List<Color> { Color.white, Color.green };

            AndroidUIManager android = Root("AndroidUIManager").AddComponent<AndroidUIManager>();
            // menuPanels keeps this order, so index 1 is the quiz list, index 2 the start panel
            // and index 3 the quiz panel, as read below.
            foreach (string name in new[] { "AndroidMainMenu", "AndroidQuizListPanel", "AndroidQuizStartPanel", "AndroidQuizPanel" })
                android.menuPanels.Add(Child(android.transform, name, false));
            android.logoutPanel = Child(android.transform, "AndroidLogoutPanel", false);
            android.loadLevelPanel = Child(android.transform, "AndroidLoadLevelPanel", false);
            android.goBackButton = Button(android.transform, "AndroidGoBackButton", android.GoBack).gameObject;
            Transform androidList = android.menuPanels[1].transform;
            Transform androidQuiz = android.menuPanels[3].transform;

            // The teacher's panel first: it keeps the students that every tracker reports at its start.
            QuizTeacherPanel teacher = Root("QuizTeacherPanel").AddComponent<QuizTeacherPanel>();
            teacher.gameObject.AddComponent<PhotonView>();
            Transform panel = Child(teacher.transform, "TeacherPanel", false).transform;
            string[] header = { "Student", "Points", "Correct", "Wrong", "Empty" };
            // Row 0 is the header: it is made with i == 0 as its flag, holds the column names and
            // gets no kick button, while rows 1 to 4 start with empty texts. The header order must
            // match the field assignments, e.g. texts[2] is the Correct column.
            for (int i = 0; i < 5; i++)
            {
                QuizStudentItem row = Child<QuizStudentItem>(panel, "StudentItem" + i, i == 0);
                // Each child name ends with the row number, e.g. PointsText3 in row 3.
                TextMeshPro[] texts = header.Select(h => Child<TextMeshPro>(row.transform, h + "Text" + i)).ToArray();
                for (int k = 0; k < texts.Length; k++)
                    texts[k].text = i == 0 ? header[k] : "";
                row.studentNameText = texts[0];
                row.pointsText = texts[1];
                row.correctAnswerCountText = texts[2];
                row.falseAnswerCountText = texts[3];
                row.emptyAnswerCountText = texts[4];
                row.finishedObject = Child(row.transform, "Finished" + i, false);
                teacher.quizStudentItems.Add(row);
                if (i == 0)
                    continue;
                // The kick button reads the student's name from its row's name text.
                QuizKickStudentButton kick = Child<QuizKickStudentButton>(row.transform, "KickButton" + i);
                kick.nameHolder = row.studentNameText;
                kick.gameObject.AddComponent<Interactable>().OnClick.AddListener(kick.OnKick);
            }
            // i <= 20 makes 21 items: the header at 0 and twenty leaderboard rows.
            for (int i = 0; i <= 20; i++)
            {
                QuizLeaderboardItem item = Child<QuizLeaderboardItem>(panel, "LeaderboardItem" + i, i == 0);
                item.order = Child<TextMeshPro>(item.transform, "Order" + i);
                item.studentName = Child<TextMeshPro>(item.transform, "LeaderName" + i);
                item.score = Child<TextMeshPro>(item.transform, "Score" + i);
                item.finishedInObject = Child(item.transform, "FinishedIn" + i, i == 0);
                item.finishedIn = Child<TextMeshPro>(item.finishedInObject.transform, "FinishedInText" + i);
                if (i == 0)
                    (item.order.text, item.studentName.text, item.score.text, item.finishedIn.text) = ("#", "Student", "Score", "Time");
                teacher.quizLeaderboardItems.Add(item);
            }
            teacher.averageScoreText = Child<TextMeshPro>(panel, "AverageScoreText");
            Clickable(panel, "AverageScoreButton", teacher.UpdateAverageScore);
            Dropdown mode = Child<Dropdown>(panel, "AverageModeDropdown");
            // The options are the AverageMode names in declaration order, so picking option n
            // passes n to ChangeAverageScoreCalculationMode.
            mode.AddOptions(Enum.GetNames(typeof(QuizTeacherPanel.AverageMode)).ToList());
            mode.onValueChanged.AddListener(teacher.ChangeAverageScoreCalculationMode);
            teacher.nextPageButton = Clickable(panel, "NextPageButton", () => teacher.ChangeStudentPageIndex(true)).gameObject;
            teacher.previousPageButton = Clickable(panel, "PreviousPageButton", () => teacher.ChangeStudentPageIndex(false)).gameObject;
            // Both page buttons start hidden.
            teacher.nextPageButton.SetActive(false);
            teacher.previousPageButton.SetActive(false);

            // The questions with their timer, answers and answered marks, and the results.
            QuizTracker tracker = Root("QuizTracker").AddComponent<QuizTracker>();
            tracker.pw = tracker.gameObject.AddComponent<PhotonView>();
            // The tracker starts with a Quiz that has no questions.
            tracker.currentQuiz = new Quiz(0, "", 0, new List<Question>(), false, false, false);
            // The same button objects are stored on both the teacher panel and the tracker, so the
            // teacher's start and end controls are the tracker's.
            teacher.startButton = tracker.activateQuizButton = Clickable(panel, "ActivateQuizButton", tracker.OnActivateQuizScreens).gameObject;
            teacher.endButton = tracker.endQuizButton = Clickable(panel, "EndQuizButton", tracker.OnEndQuizTeacher).gameObject;
            tracker.endQuizButton.SetActive(false);
            tracker.endQuizButtonAndroid = Button(androidQuiz, "AndroidEndQuizButton", tracker.OnEndQuizTeacher).gameObject;
            Transform questions = (tracker.quizTrackerPanel = Child(tracker.transform, "QuizTrackerPanel", false)).transform;
            tracker.timerText = Child<TextMeshPro>(questions, "TimerText");
            tracker.questionNumberText = Child<TextMeshPro>(questions, "QuestionNumberText");
            tracker.questionHead = Child<TextMeshPro>(questions, "QuestionHeadText");
            tracker.questionPointValue = Child<TextMeshPro>(questions, "QuestionPointText");
            tracker.timerTextAndroid = Child<TextMeshProUGUI>(androidQuiz, "AndroidTimerText");
            tracker.questionNumberTextAndroid = Child<TextMeshProUGUI>(androidQuiz, "AndroidQuestionNumberText");
            tracker.questionHeadAndroid = Child<TextMeshProUGUI>(androidQuiz, "AndroidQuestionHeadText");
            tracker.questionPointValueAndroid = Child<TextMeshProUGUI>(androidQuiz, "AndroidQuestionPointText");
            // Each pass adds one hologram and one Android button, so quizAnswerButtons[k] and
            // quizAnswerButtonsAndroid[k] are the same answer, numbered k + 1 in their names.
            for (int i = 1; i <= 4; i++)
            {
                QuizAnswerButton answer = Child<QuizAnswerButton>(questions, "AnswerButton" + i);
                answer.gameObject.AddComponent<Interactable>().OnClick.AddListener(answer.SelectAnswer);
                answer.answerTitle = Child<TextMeshPro>(answer.transform, "AnswerTitle" + i);
                answer.meshRenderer = answer.gameObject.AddComponent<MeshRenderer>();
                answer.holoMaterials = materials;
                tracker.quizAnswerButtons.Add(answer);
                QuizAnswerButton androidAnswer = Child<QuizAnswerButton>(androidQuiz, "AndroidAnswerButton" + i);
                androidAnswer.gameObject.AddComponent<Button>().onClick.AddListener(androidAnswer.SelectAnswer);
                androidAnswer.answerTitleAndroid = Child<TextMeshProUGUI>(androidAnswer.transform, "AndroidAnswerTitle" + i);
                androidAnswer.androidButtonImage = androidAnswer.gameObject.AddComponent<Image>();
                androidAnswer.answerColors = colors;
                tracker.quizAnswerButtonsAndroid.Add(androidAnswer);
            }
            // Twenty question markers with no Android copy; marker n is stored at index n - 1,
            // e.g. QuestionState5 at index 4.
            for (int i = 1; i <= 20; i++)
            {
                QuizQuestionStateItem state = Child<QuizQuestionStateItem>(questions, "QuestionState" + i);
                state.questionNumber = i;
                (state.questionNumberText = Child<TextMeshPro>(state.transform, "QuestionStateNumber" + i)).text = i.ToString();
                state.meshRenderer = state.gameObject.AddComponent<MeshRenderer>();
                state.holoMaterials = materials;
                tracker.quizQuestionStateItems.Add(state);
            }
            // The hologram and Android navigation buttons call the same tracker methods.
            tracker.nextQuestionButton = Clickable(questions, "NextQuestionButton", tracker.LoadNextQuestion).gameObject;
            tracker.prevQuestionButton = Clickable(questions, "PreviousQuestionButton", tracker.LoadPreviousQuestion).gameObject;
            tracker.nextQuestionButtonAndroid = Button(androidQuiz, "AndroidNextQuestionButton", tracker.LoadNextQuestion).gameObject;
            tracker.prevQuestionButtonAndroid = Button(androidQuiz, "AndroidPreviousQuestionButton", tracker.LoadPreviousQuestion).gameObject;
            tracker.quizResultsPanel = Child(tracker.transform, "QuizResultsPanel", false);
            tracker.resultsText = Child<TextMeshPro>(tracker.quizResultsPanel.transform, "QuizResultsText");

            // The lesson's quizzes for the teacher, and the start screen the teacher opens for everyone.
            GameObject root = Root("QuizManager");
            QuizManager quiz = root.AddComponent<QuizManager>();
            QuizList list = root.AddComponent<QuizList>();
            QuizPanelManager panels = root.AddComponent<QuizPanelManager>();
            panels.teacherPanel = panel.gameObject;
            // The results panel here is the one the tracker created above, so the tracker must be
            // built before this point.
            panels.resultsPanel = tracker.quizResultsPanel;
            panels.quizListPanel = Child(root.transform, "QuizListPanel", false);
            for (int i = 1; i <= 4; i++)
            {
                QuizListButton button = Child<QuizListButton>(panels.quizListPanel.transform, "QuizListButton" + i);
                button.gameObject.AddComponent<Interactable>().OnClick.AddListener(button.OnSelecrQuiz);
                button.quizName = Child<TextMeshPro>(button.transform, "QuizName" + i);
                list.quizListButtons.Add(button);
                QuizListButton androidButton = Child<QuizListButton>(androidList, "AndroidQuizListButton" + i);
                androidButton.gameObject.AddComponent<Button>().onClick.AddListener(androidButton.OnSelecrQuiz);
                // Only the Android list buttons get the AndroidUIManager.
                androidButton.androidUIManager = android;
                androidButton.quizNameAndroid = Child<TextMeshProUGUI>(androidButton.transform, "AndroidQuizName" + i);
                list.quizListButtonsAndroid.Add(androidButton);
            }
            Transform start = (panels.studentPanel = Child(root.transform, "QuizStartPanel", false)).transform;
            quiz.startQuizTitle = Child<TextMeshPro>(start, "StartQuizTitle");
            quiz.startQuizDescription = Child<TextMeshPro>(start, "StartQuizDescription");
            Clickable(start, "StartQuizButton", quiz.OnStartQuiz);
            // The quiz can be started from either the hologram start panel or the Android start
            // panel, menuPanels[2], and both call OnStartQuiz.
            Button(android.menuPanels[2].transform, "AndroidStartQuizButton", quiz.OnStartQuiz);
            ActivateRoots();
        }
    }
}
