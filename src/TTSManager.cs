// Reads the GPT board's text aloud: the speech request goes out with the lesson's GPT key.
public class TTSManager : ChatGPTTextToSpeech
{
    public void SynthesizeAndPlay(string text)
    {
        apiKey = UsersInRoomServerSync.instance.gptKey;
        SpeakGPTResponse(text);
    }
}
