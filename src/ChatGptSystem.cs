/*
 * Sends a typed question to the server's user/chat endpoint, shows the reply on a board and
 * mirrors it to other players over Photon. Ask and the request coroutine only set flags. Update
 * acts on each flag one frame later and clears it, so the request starts and the share follows in
 * separate frames. The reply text is kept as answerText. The play RPC passes that text to
 * TTSManager on every client, while the stop RPC halts audioSource; both also recolor audioText.
 */
using OpenAI;
using Photon.Pun;
using System.Collections;
using UnityEngine;
using TMPro;
using UnityEngine.Networking;
using System.Collections.Generic;
using System.Net.Mail;
using UnityEngine.UI;

public class ChatGptSystem : MonoBehaviour
{

    private OpenAIApi openai = new OpenAIApi("YOUR_OPENAI_API_KEY");

    [SerializeField] GameObject textBoardObject;
    [SerializeField] GameObject inputObject;
    [SerializeField] GameObject inputObjectAndroid;
    [SerializeField] GameObject titleObject;
    [SerializeField] TextMeshProUGUI boardTextObject;
    [SerializeField] GameObject askButton;

    [SerializeField] PhotonView photonView;

    [SerializeField] TTSManager TTSManager;

    private string prompt = "You are an AI assistant in a college class. Answer the questions in the language they are asked.";

    /// <summary>
    /// Latest answer to be spoken. It is set both from the local server reply and from a received
    /// Share, so each client speaks whatever text it last got.
    /// </summary>
    private string answerText;

    public AudioSource audioSource;

    /// <summary>
    /// Only AudioSwitch flips this, and only on the client that called it; the play and stop RPCs
    /// leave other clients' flags unchanged.
    /// </summary>
    public bool isPlayingAudio;

    public TMP_Text audioText;
    
    /// <summary>
    /// Set by Ask and by a successful reply; Update handles each at most once per frame and resets
    /// it.
    /// </summary>
    private bool isAsk;
    private bool isShare;
    
    void Start()
    {
        Debug.Log("Start gpt board");
        textBoardObject.SetActive(true);
        Debug.Log("textBoardObject activated");
    }

    void Update()
    {
        if (isAsk)
        {
            Debug.LogError("MEEE"); //Buraya girdi
            StartCoroutine(AskGPTServer());
            isAsk = false;
        }

        if (isShare)
        {
            Debug.LogError("Sharon");
            ShareTheQueryButton();
            isShare = false;
        }
    }

    public void Ask()
    {
        // The desktop field is used only when GlobalVariables.instance exists and isAndroid is
        // false, so a missing instance falls back to the Android field. AskGPTServer,
        // ShareTheQueryButton and Share repeat the same choice.
        GameObject inputObj = GlobalVariables.instance != null && !GlobalVariables.instance.isAndroid ? inputObject : inputObjectAndroid;
        Debug.LogError("Who asked?");
        var input = inputObj.GetComponent<TMP_InputField>().text = inputObj.GetComponent<TMP_InputField>().text;
        isAsk = true;
    }
    IEnumerator AskGPTServer()
    {
        Debug.LogError("Asking GPT");
        WWWForm form = new WWWForm();
        GameObject inputObj = GlobalVariables.instance != null && !GlobalVariables.instance.isAndroid ? inputObject : inputObjectAndroid;
        var inputText = inputObj.GetComponent<TMP_InputField>().text;
        Debug.Log("AskGPTServer " + inputText);
        form.AddField("message",inputText);
        form.AddField("Content-Type","text/csv");
        
        // The using block disposes the request once the coroutine leaves this scope, whatever the
        // outcome.
        using (UnityWebRequest www = UnityWebRequest.Post(GlobalVariables.serverURL+"user/chat", form))
        {
            yield return www.SendWebRequest();
            if (www.isNetworkError || www.isHttpError)
            {
                Debug.LogError(www.error);
            }
            else
            {
                Debug.LogError(www.downloadHandler.text);
                string jsonString = www.downloadHandler.text;
                
                // The whole response body is shown and stored as the answer without parsing; a
                // failed request is only logged and leaves the board as it was.
                if (jsonString != null)
                {
                    Debug.LogError(jsonString);
                    
                    titleObject.GetComponent<TextMeshPro>().SetText(inputText);
                    boardTextObject.text = jsonString;
                    answerText = jsonString;
                    // Sharing is deferred to the next Update, so other players only get the answer
                    // after the request succeeded here.
                    isShare = true;
                }
                else
                {
                    Debug.LogError("Failed to parse JSON");
                }
                
            }
        }
    }

    public void ShareTheQueryButton()
    {
        string titleText = titleObject.GetComponent<TextMeshPro>().text;
        string boardText = boardTextObject.text;
        string inputText = GlobalVariables.instance != null && !GlobalVariables.instance.isAndroid ? inputObject.GetComponent<TMP_InputField>().text : inputObjectAndroid.GetComponent<TMP_InputField>().text;
        // Goes to Others only, since the sender already shows this content; receivers overwrite
        // their title, board, answer and input field with these three strings.
        photonView.RPC("Share", RpcTarget.Others, titleText, boardText, inputText);
    }

    public void AudioSwitch()
    {
        
        if (isPlayingAudio)
        {
            StopAudio();
        }
        else
        {
            PlayAudio();
        }

        isPlayingAudio = !isPlayingAudio;
    }

    public void PlayAudio()
    {
        // Targets All, so the caller also plays through the RPC. Each client synthesizes its own
        // answerText, which matches the caller's only after Share reached it.
        photonView.RPC("RPC_PlayAudio",RpcTarget.All);
    }

    [PunRPC]
    public void RPC_PlayAudio()
    {
        TTSManager.SynthesizeAndPlay(answerText);
        audioText.color = Color.green;
    }

    public void StopAudio()
    {
        photonView.RPC("RPC_StopAudio",RpcTarget.All);
    }
    
    [PunRPC]
    public void RPC_StopAudio()
    {
        audioSource.Stop();
        audioText.color = Color.red;
    }

    public void ResumeAudio()
    {
        audioSource.UnPause();
    }
    
    [PunRPC]
    void Share(string titleText, string boardText, string inputText)
    {
        Debug.LogError("Sharon Answer");
        titleObject.GetComponent<TextMeshPro>().SetText(titleText);
        boardTextObject.text = boardText;
        // Keeping answerText in step lets a later RPC_PlayAudio speak the shared answer rather
        // than an earlier local one.
        answerText = boardText;
        (GlobalVariables.instance != null && !GlobalVariables.instance.isAndroid ? inputObject : inputObjectAndroid).GetComponent<TMP_InputField>().text = inputText;
    }
}
