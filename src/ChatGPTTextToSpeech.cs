using UnityEngine;
using UnityEngine.Networking;
using System.Collections;
using System.Text;

public class ChatGPTTextToSpeech : MonoBehaviour
{
    
    // OpenAI API Endpoints and Keys
    private string apiUrl = "https://api.openai.com/v1/tts";
    private string apiKey;

    private string lastGPTResponse; // Store the last GPT response
    public AudioSource audioSource;

    // Function to be called externally after GPT responds
    public string SpeakGPTResponse(string response)
    {
        lastGPTResponse = response;
        // The key is read on every call, so the latest synced key is used.
        apiKey = UsersInRoomServerSync.instance.gptKey;
        StartCoroutine(Speak(response));
        return response;
    }

    IEnumerator Speak(string text)
    {
        // Create a UnityWebRequest to send the text to the TTS API
        UnityWebRequest request = new UnityWebRequest(apiUrl, "POST");
        // JsonConvert.ToString adds the quotes and escapes the text, so quotes or newlines in it
        // keep the body valid JSON; null is sent as empty text.
        byte[] bodyRaw = Encoding.UTF8.GetBytes("{\"text\": " + Newtonsoft.Json.JsonConvert.ToString(text ?? "") + "}");
        request.uploadHandler = new UploadHandlerRaw(bodyRaw);
        request.downloadHandler = new DownloadHandlerBuffer();
        request.SetRequestHeader("Authorization", "Bearer " + apiKey);
        request.SetRequestHeader("Content-Type", "application/json");

        yield return request.SendWebRequest();

        if (request.isNetworkError || request.isHttpError)
        {
            Debug.LogError("Text-to-Speech request error: " + request.error);
        }
        else
        {
            // The audio is returned in the response body
            byte[] audioData = request.downloadHandler.data;
            PlayAudio(audioData);
        }
    }

    // The speech comes as 16-bit mono PCM at 24 kHz.
    void PlayAudio(byte[] audioData)
    {
        // Two bytes per sample, and an odd trailing byte is dropped; 48000 bytes give 24000
        // samples, one second at 24 kHz.
        float[] samples = new float[audioData.Length / 2];
        for (int i = 0; i < samples.Length; i++)
        {
            // Dividing by 32768 maps -32768..32767 to -1..just under 1.
            samples[i] = System.BitConverter.ToInt16(audioData, i * 2) / 32768f;
        }
        // The length is in samples, with one channel and no streaming.
        AudioClip clip = AudioClip.Create("Speech", samples.Length, 1, 24000, false);
        clip.SetData(samples, 0);
        audioSource.clip = clip;
        audioSource.Play();
    }
}
