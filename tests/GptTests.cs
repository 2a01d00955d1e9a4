/*
 * Checks the GPT board. Typed and spoken questions are answered and shared with the other players,
 * shared answers can be played aloud, and buttons read their own text. The board toggle and the
 * OpenAI sample depend on the lesson's GPT key. Answers arrive over time, so most checks poll with
 * Player.Until; sent messages are read from PhotonStandIn.Sent, and ClassWithKey rebuilds the
 * class with a chosen key.
 */
using System.Collections.Generic;
using System.Linq;
using Microsoft.MixedReality.Toolkit;
using Microsoft.MixedReality.Toolkit.Input;
using Photon.Pun;
using Start;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityStandIn;
using Xunit;

namespace Program.Tests
{
    public class GptTests
    {
        const string Question = "How does the heart pump blood?";

        static AudioSource Speaker(string name)
        {
            return Device.Find(name).GetComponent<AudioSource>();
        }

        static int Shares
        {
            // Counts every Share message sent so far, whatever its target or arguments.
            get { return PhotonStandIn.Sent.Count(s => s.StartsWith("Share(")); }
        }

        static void Ask(string question)
        {
            Player.Type("GptQuestionInput", question);
            Player.Press("AskButton");
        }

        [Fact]
        public void AQuestionTypedOrSpokenIsAnsweredAndShared()
        {
            Player.TeacherInClass();
            Ask(Question);
            Assert.True(Player.Until(() => Player.Text("GptAnswerText").Contains("heart")));
            Assert.Equal(Question, Player.Text("GptTitleText"));
            // The share carries the question, the answer as shown and the question again, and goes
            // only to the other clients.
            Assert.True(Player.Until(() => PhotonStandIn.Sent.Contains($"Share({Question}, {Player.Text("GptAnswerText")}, {Question}) to Others")));

            Player.Type("GptQuestionInput", "Where is the femur?");
            // Raising the "Ask" keyword asks the newly typed question, and the call is expected to
            // return 1. Shares reaching 2 shows the spoken question was shared just like the typed
            // one.
            Assert.Equal(1, ((MixedRealityInputSystem)CoreServices.InputSystem).RaiseSpeechKeyword("Ask"));
            Assert.True(Player.Until(() => Player.Text("GptAnswerText").Contains("femur") && Shares == 2));
        }

        [Fact]
        public void AnEmptyQuestionLeavesTheBoardAsItWas()
        {
            Player.TeacherInClass();
            Ask("");
            // Two seconds of run time give any answer a chance to arrive before the test checks
            // that none did; ?? lets a null text count as empty.
            Engine.Run(2f);
            Assert.Equal("", Player.Text("GptAnswerText") ?? "");
            Assert.Equal(0, Shares);
        }

        [Fact]
        public void AnAnswerSharedByAnotherPlayerIsReadAloudHere()
        {
            Player.TeacherInClass();
            PhotonView board = Device.Find("GPT Tahta").GetComponent<PhotonView>();
            PhotonStandIn.Rpc("ada", board, "Share", "Why?", "Because the muscle contracts.", "Why?");
            // The remote call sets the answer text directly, so no polling is needed here.
            Assert.Equal("Because the muscle contracts.", Player.Text("GptAnswerText"));

            Player.Press("AudioButton");
            Assert.Contains("RPC_PlayAudio() to All", PhotonStandIn.Sent);
            Assert.True(Player.Until(() => Speaker("GPT Tahta").isPlaying));
            Assert.Equal(Color.green, Device.Find("AudioText").GetComponent<TMP_Text>().color);
            Player.Press("AudioButton");
            // A second press stops the speaker at once, checked without polling.
            Assert.False(Speaker("GPT Tahta").isPlaying);
        }

        [Fact]
        public void AButtonReadsItsOwnTextAloud()
        {
            Player.TeacherInClass();
            Player.Press("ReadAloudButton");
            Assert.True(Player.Until(() => Speaker("ReadAloudButton").isPlaying));
            Assert.True(Speaker("ReadAloudButton").clip.length > 0f);
        }

        // The teacher's class with the lesson's GPT key as given; returns the board toggle's view
        // id as the scene built it, the id every client's copy of the scene shares.
        static int ClassWithKey(string key)
        {
            Player.TeacherOpensRoom();
            UsersInRoomServerSync.instance.gptKey = key;
            int built = 0;
            // The handler records the toggle's view id whenever a scene loads, so the caller can
            // compare it with the id the toggle has after the load.
            SceneManager.sceneLoaded += (scene, mode) => built = Device.Find("GptBoardToggleButton").GetComponent<PhotonView>().ViewID;
            // Ada joins before the class opens, so she is in the room that loads Class 1.
            PhotonStandIn.Join("ada");
            Player.Press("GoClassButton");
            Assert.True(Player.InScene("Class 1"));
            return built;
        }

        [Fact]
        public void TheBoardIsToggledForEveryoneOnlyWithTheLessonsKey()
        {
            int built = ClassWithKey("gpt-key-c1");
            PhotonView toggle = Device.Find("GptBoardToggleButton").GetComponent<PhotonView>();
            Assert.Equal(built, toggle.ViewID);
            Player.Press("GptBoardToggleButton");
            Assert.Contains("RPC_ToggleClipping() to All", PhotonStandIn.Sent);
            Assert.False(Player.Active("GPT Tahta"));
            // Ada's toggle call, received here, shows the board again, so each call flips it.
            PhotonStandIn.Rpc("ada", toggle, "RPC_ToggleClipping");
            Assert.True(Player.Active("GPT Tahta"));

            // Without a key the board starts hidden, and pressing the toggle only gives the
            // notice.
            ClassWithKey(null);
            Assert.False(Player.Active("GPT Tahta"));
            Player.Press("GptBoardToggleButton");
            Assert.False(Player.Active("GPT Tahta"));
            Assert.Equal("You don't have a valid GPT key", Player.Notice);
        }

        [Fact]
        public void TheOpenAISampleGetsACompletionOfItsPrompt()
        {
            var logged = new List<string>();
            // Log lines are collected during the test. The finally block unsubscribes, so later
            // tests don't add to this list.
            Engine.Logged += logged.Add;
            try
            {
                Player.TeacherInClass();
                Assert.True(Player.Until(() => logged.Any(l => l.StartsWith("Response: ") && l.Contains("\"text_completion\"") && l.Contains("Once"))));

                // The key is the lesson's: without one the sample is refused.
                logged.Clear();
                ClassWithKey(null);
                // With no key the request is refused with HTTP 401, and the line is logged with
                // "Error:" twice.
                Assert.True(Player.Until(() => logged.Contains("Error: Error: HTTP/1.1 401 Unauthorized")));
            }
            finally
            {
                Engine.Logged -= logged.Add;
            }
        }
    }
}
