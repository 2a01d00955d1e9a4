/*
 * Tests the quiz from both sides of the class. Results reads the server store's quiz results
 * inside Store.Locked, and ToList gives assertions a snapshot of them. Report plays a student's
 * tracker by sending RPC_UpdateStudentStatus. TeacherInQuiz brings the local teacher to the Quiz
 * scene with the lesson's list loaded. StudentInQuiz brings a local student there and starts the
 * first quiz. Lesson course-1 holds two quizzes: Bones of the Arm with three questions and The
 * Heart with one.
 */
using System.Collections.Generic;
using System.Linq;
using Photon.Pun;
using StandIn.Server;
using Start;
using TMPro;
using UnityEngine;
using UnityStandIn;
using Xunit;

namespace Program.Tests
{
    public class QuizTests
    {
        static List<QuizResult> Results
        {
            // Each read copies the store's current results, so a polling lambda sees results
            // posted since the last check.
            get { return ServerStandIn.Store.Locked(() => ServerStandIn.Store.QuizResults.ToList()); }
        }

        // A student's tracker reports its progress, as at the scene's start and after each answer.
        static void Report(string nick, int points, int right, int wrong, int empty, bool finished = false)
        {
            // Counts are sent as strings in the order nick, points, right, wrong, empty, finished,
            // the same order the status call shows in sent messages.
            PhotonStandIn.Rpc(nick, Player.View("QuizTracker"), "RPC_UpdateStudentStatus", nick, points.ToString(), right.ToString(), wrong.ToString(), empty.ToString(), finished);
        }

        // The teacher's class moves to the quiz, whose list holds the lesson's quizzes.
        static void TeacherInQuiz()
        {
            Player.TeacherInClass(modules: true);
            Player.Press("HandMenuQuizButton");
            Assert.True(Player.InScene("Quiz"));
            // QuizListButton2 turning active shows both quizzes are listed.
            Assert.True(Player.Until(() => Player.Active("QuizListButton2")));
        }

        // A student in the teacher's class, which the teacher moves to the quiz; the student starts it.
        static void StudentInQuiz()
        {
            Player.StudentInClass();
            // Waiting for course-1 to be current lets the quiz list load for that lesson; two
            // quizzes then arrive, and RPC_SetCurrentQuiz with 0 picks Bones of the Arm.
            Assert.True(Player.Until(() => LessonBucket.instance.currentLessonID == "course-1"));
            PhotonStandIn.Rpc("teacher", Player.View("SceneMenu"), "RPC_LoadLevel", "Quiz");
            Assert.True(Player.InScene("Quiz"));
            Assert.True(Player.Until(() => QuizManager.instance.quizzes.Count == 2));
            PhotonStandIn.Rpc("teacher", Player.View("QuizTracker"), "RPC_SetCurrentQuiz", 0);
            PhotonStandIn.Rpc("teacher", Player.View("QuizTracker"), "RPC_ActivateStartQuizScreen");
            Assert.Equal("Bones of the Arm", Player.Text("StartQuizTitle"));
            Player.Press("StartQuizButton");
        }

        [Fact]
        public void TeacherPicksAQuizOfTheLessonAndOpensTheStartScreenForEveryone()
        {
            TeacherInQuiz();
            // List buttons count from 1 and quiz indexes from 0: button 1 shows quiz 0, and
            // pressing The Heart sends index 1 below. Button 3 stays hidden because there are two
            // quizzes.
            Assert.Equal("Bones of the Arm", Player.Text("QuizName1"));
            Assert.False(Player.Active("QuizListButton3"));
            Report("ada", 0, 0, 0, 3);

            Player.Press("The Heart");
            Assert.True(Player.WasSentExactly("RPC_SetCurrentQuiz(1) to All"));
            // Picking fills the start description with the question count and duration, and hides
            // the list.
            Assert.Equal("Questions: 1\nDuration: 00:05:00", QuizManager.instance.startQuizDescription.text);
            Assert.False(Player.Active("QuizListPanel"));
            Assert.Equal("ada", Player.Text("StudentText1"));
            Assert.Equal("0", Player.Text("EmptyText1"));

            // Activation goes to Others only, and the teacher's buttons swap from Activate to End.
            Player.Press("ActivateQuizButton");
            Assert.True(Player.WasSentExactly("RPC_ActivateStartQuizScreen() to Others"));
            Assert.False(Player.Active("ActivateQuizButton"));
            Assert.True(Player.Active("EndQuizButton"));
        }

        [Fact]
        public void StudentAnswersEachQuestionAgainstTheTimerAndTheResultsArePosted()
        {
            StudentInQuiz();
            // Starting reports a 60 s timer to the master client.
            Assert.True(Player.WasSentExactly("RPC_StartStudentTimeTeacher(student, 60, False) to MasterClient"));
            Assert.Equal("Which bone is in the upper arm?", Player.Text("QuestionHeadText"));
            // A right first answer gives 10 points with 1 right, 0 wrong and 2 empty. Then Ulna is
            // wrong and 8 is right, ending at 40 points with 2 right and 1 wrong. Each answer
            // posts a result, 10, 10 and 40, so the third question added 30.
            Player.Press("Humerus");
            Assert.True(Player.WasSentExactly("RPC_UpdateStudentStatus(student, 10, 1, 0, 2, False) to All"));
            Assert.Equal("Answered", Device.Find("QuestionState1").GetComponent<MeshRenderer>().sharedMaterial.name);
            Player.Press("NextQuestionButton");
            Player.Press("Ulna");
            Player.Press("NextQuestionButton");
            Assert.Equal("Question: 3/3", Player.Text("QuestionNumberText"));
            Player.Press("8");
            Assert.True(Player.WasSentExactly("RPC_UpdateStudentStatus(student, 40, 2, 1, 0, False) to All"));
            Assert.True(Player.Until(() => Results.Count == 3));
            Assert.Equal(new[] { 10, 10, 40 }, Results.Select(r => r.points));

            // At 55 s the quiz is still running; after 6 more seconds the 60 s timer has passed.
            // The results panel then shows 40, one final result is posted with quiz id "1", and a
            // finished status goes to All.
            Engine.Run(55f);
            Assert.True(Player.Active("QuizTrackerPanel"));
            Engine.Run(6f);
            Assert.EndsWith("Score:</color> 40", Player.Text("QuizResultsText"));
            Assert.True(Player.Until(() => Results.Any(r => r.final)));
            QuizResult final = Results.Single(r => r.final);
            Assert.Equal(("student", 40, 2, 1, "1", "course-1"), (final.studentName, final.points, final.trueCount, final.falseCount, final.quizId, final.courseId));
            Assert.True(Player.WasSentExactly("RPC_UpdateStudentStatus(student, 40, 2, 1, 0, True) to All"));
        }

        [Fact]
        public void TeacherFollowsTheStudentsByPagesKicksOneAndEndsTheQuiz()
        {
            TeacherInQuiz();
            string[] students = { "ada", "bob", "cem", "dan", "eve" };
            // Five students are reported, each with 3 empty answers: the first is already in the
            // class, so only the other four join.
            foreach (string nick in students.Skip(1))
                PhotonStandIn.Join(nick);
            foreach (string nick in students)
                Report(nick, 0, 0, 0, 3);
            Player.Press("Bones of the Arm");
            Player.Press("ActivateQuizButton");
            // Only bob starts a timer before the reports. After 5.5 s bob fills row 2 and leads
            // the board finishing in 00:00:05, with ada second at 00:01:00.
            PhotonStandIn.Rpc("bob", Player.View("QuizTracker"), "RPC_StartStudentTimeTeacher", "bob", 60f, false);
            Report("ada", 10, 1, 0, 2);
            Report("bob", 50, 2, 1, 0);
            Engine.Run(5.5f);
            Assert.Equal(("bob", "50", "2", "1"), (Player.Text("StudentText2"), Player.Text("PointsText2"), Player.Text("CorrectText2"), Player.Text("WrongText2")));
            Assert.Equal(("1", "bob", "50"), (Player.Text("Order1"), Player.Text("LeaderName1"), Player.Text("Score1")));
            Assert.Equal(("00:00:05", "ada", "00:01:00"), (Player.Text("FinishedInText1"), Player.Text("LeaderName2"), Player.Text("FinishedInText2")));

            Player.Press("AverageScoreButton");
            // The default average is (10 + 50 + 0 + 0 + 0) / 5 = 12.00; dropdown option 3 gives
            // 0.00 for the same scores.
            Assert.Equal("12.00", Player.Text("AverageScoreText"));
            Device.Set("AverageModeDropdown", "3");
            Player.Press("AverageScoreButton");
            Assert.Equal("0.00", Player.Text("AverageScoreText"));

            // Rows are paged four at a time: dan is row 4 and eve alone fills page two.
            Assert.Equal("dan", Player.Text("StudentText4"));
            Player.Press("NextPageButton");
            Assert.Equal("eve", Player.Text("StudentText1"));
            Assert.False(Player.Active("StudentItem2"));
            Player.Press("PreviousPageButton");

            // Kicking row 1 sends Reject for that student to All, and bob moves up to row 1.
            Player.Press("KickButton1");
            Assert.True(Player.WasSentExactly("Reject(@ada, ada) to All"));
            Assert.Equal("bob", Player.Text("StudentText1"));

            Player.Press("EndQuizButton");
            Assert.True(Player.WasSentExactly("RPC_EndQuizTeacher() to Others"));
            // After the end, eve's finished report marks row 4, yet Activate stays hidden; it
            // returns only once each of the four remaining students has reported finished.
            Report("eve", 0, 0, 0, 3, true);
            Assert.True(Player.Active("Finished4") && !Player.Active("ActivateQuizButton"));
            foreach (string nick in students.Skip(1).Take(3))
                Report(nick, 0, 0, 0, 3, true);
            Assert.True(Player.Active("ActivateQuizButton"));
        }

        [Fact]
        public void TheTeachersEndFinishesAStudentsQuizAndAKickSendsTheStudentToTheHub()
        {
            // Ending after one right answer shows results and posts a final result of 10. The
            // teacher's Reject then sends the student to GameManager and out of the room.
            StudentInQuiz();
            Player.Press("Humerus");
            PhotonStandIn.Rpc("teacher", Player.View("QuizTracker"), "RPC_EndQuizTeacher");
            Assert.True(Player.Active("QuizResultsPanel"));
            Assert.True(Player.Until(() => Results.Any(r => r.final && r.points == 10)));

            PhotonStandIn.Rpc("teacher", Player.View("QuizTeacherPanel"), "Reject", PhotonNetwork.LocalPlayer, "student");
            Assert.True(Player.InScene("GameManager"));
            Assert.False(PhotonNetwork.InRoom);
        }

        [Fact]
        public void TheGeometricAverageOfTwentyFullScoresIsAHundred()
        {
            TeacherInQuiz();
            // Twenty students each score 100; with dropdown option 1 the average must stay 100.00.
            // A plain product of these scores, 100^20 = 1e40, would lie beyond float's range.
            for (int i = 0; i < 20; i++)
            {
                PhotonStandIn.Join("s" + i);
                Report("s" + i, 100, 3, 0, 0);
            }
            Player.Press("Bones of the Arm");
            Device.Set("AverageModeDropdown", "1");
            Player.Press("AverageScoreButton");
            Assert.Equal("100.00", Player.Text("AverageScoreText"));
        }

        [Fact]
        public void AQuestionShowsOnlyItsOwnAnswersAndAnEarlyEndIsPostedOnce()
        {
            StudentInQuiz();
            // Editing the live quiz: question two loses its fourth answer and question three gains
            // a fifth. Answer button 4 is then hidden on question two and shown on question three
            // with the title 12.
            List<Question> questions = QuizTracker.instance.currentQuiz.questions;
            questions[1].answers.RemoveAt(3);
            questions[2].answers.Add(new Answer("20", false));
            Player.Press("Humerus");
            Player.Press("NextQuestionButton");
            Assert.False(Player.Active("AnswerButton4"));
            Player.Press("NextQuestionButton");
            Assert.True(Player.Active("AnswerButton4") && Player.Text("AnswerTitle4") == "12");

            // The teacher ends early and 61 s then pass the timer as well, yet only one final
            // result may be posted.
            PhotonStandIn.Rpc("teacher", Player.View("QuizTracker"), "RPC_EndQuizTeacher");
            Engine.Run(61f);
            Assert.Single(Results, r => r.final);
        }
    }
}
