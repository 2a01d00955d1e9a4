/*
 * Builds class 1's GPT board and the hand-menu toggle that shows it. GptBoard creates the board
 * object, attaches ChatGptSystem and fills its fields, mostly by name through Set, with the text
 * board, title, answer text, inputs, buttons, audio and text-to-speech manager, then adds the
 * voice, click-query and read-aloud helpers. ToggleTarget turns a clickable button into a
 * networked ToggleButton aimed at a given object; GptBoard uses it for the board, and the MR
 * viewer reuses it for its cross-section plane.
 */
using System.Collections.Generic;
using Microsoft.MixedReality.Toolkit.UI;
using Photon.Pun;
using TMPro;
using UnityEngine;

namespace Start
{
    public static partial class Scenes
    {
        // Class 1's GPT board ("GPT Tahta"): ask by typing or by saying "ask", the answer shared
        // with everyone and read aloud, a button that reads its own text, the master's hand-menu
        // toggle that shows or hides the board for everyone, and the OpenAI sample.
        static void GptBoard(Transform handMenu)
        {
            GameObject board = Root("GPT Tahta");
            ChatGptSystem gpt = board.AddComponent<ChatGptSystem>();
            Set(gpt, "photonView", board.AddComponent<PhotonView>());
            GameObject textBoard = Child(board.transform, "TextBoard", false);
            Set(gpt, "textBoardObject", textBoard);
            Set(gpt, "titleObject", Child<TextMeshPro>(textBoard.transform, "GptTitleText").gameObject);
            Set(gpt, "boardTextObject", Child<TextMeshProUGUI>(textBoard.transform, "GptAnswerText"));
            TMP_InputField input = Field(board.transform, "GptQuestionInput");
            Set(gpt, "inputObject", input.gameObject);
            GameObject inputAndroid = Field(board.transform, "GptQuestionInputAndroid").gameObject;
            // The Android input starts hidden; only the typed field shows on creation.
            inputAndroid.SetActive(false);
            Set(gpt, "inputObjectAndroid", inputAndroid);
            Set(gpt, "askButton", Clickable(board.transform, "AskButton", gpt.Ask).gameObject);
            Clickable(board.transform, "ShareButton", gpt.ShareTheQueryButton);
            // AudioText is a child of the AudioButton, whose click calls AudioSwitch; its label
            // starts as "Audio".
            gpt.audioText = Child<TextMeshPro>(Clickable(board.transform, "AudioButton", gpt.AudioSwitch).transform, "AudioText");
            gpt.audioText.text = "Audio";
            TTSManager tts = board.AddComponent<TTSManager>();
            // One AudioSource on the board serves both TTSManager and ChatGptSystem.
            tts.audioSource = gpt.audioSource = board.AddComponent<AudioSource>();
            Set(gpt, "TTSManager", tts);
            board.AddComponent<VoiceCommandHandler>().gptSystem = gpt;
            board.AddComponent<ClickQuery>().tmpInputField = input;
            board.AddComponent<TTSSetup>();

            GameObject readAloud = Clickable(board.transform, "ReadAloudButton").gameObject;
            // The read-aloud button has its own AudioSource, separate from the board's.
            readAloud.AddComponent<ChatGPTTextToSpeech>().audioSource = readAloud.AddComponent<AudioSource>();
            ButtonTextToSpeech speech = readAloud.AddComponent<ButtonTextToSpeech>();
            speech.textMesh = Child<TextMeshPro>(readAloud.transform, "ReadAloudText");
            speech.textMesh.text = "Ask the board a question";

            ToggleButton toggle = Clickable(handMenu, "GptBoardToggleButton").gameObject.AddComponent<ToggleButton>();
            // ToggleTarget runs first, and isGPTBoard is then set on top of the generic networked
            // setup.
            ToggleTarget(toggle, board);
            toggle.isGPTBoard = true;

            Root("OpenAIExample").AddComponent<OpenAIExample>();
        }

        // A networked toggle button with the scene's PhotonView, shared by every client.
        static void ToggleTarget(ToggleButton toggle, GameObject target)
        {
            // The target goes into ClippingObject, and DeactivateObjects gets an empty list rather
            // than none.
            Set(toggle, "ClippingObject", target);
            Set(toggle, "DeactivateObjects", new List<GameObject>());
            toggle.isPhoton = true;
            // Each toggle gets its own PhotonView on the button's object, stored in pw alongside
            // the isPhoton flag.
            toggle.pw = toggle.gameObject.AddComponent<PhotonView>();
            // Clickable returns an Interactable, so the button's object has one for GetComponent
            // to find; the click then calls ToggleClipping.
            toggle.gameObject.GetComponent<Interactable>().OnClick.AddListener(toggle.ToggleClipping);
        }
    }
}
