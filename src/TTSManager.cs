// Reads the GPT board's text aloud.
public class TTSManager : ChatGPTTextToSpeech
{
    public void SynthesizeAndPlay(string text)
    {
        SpeakGPTResponse(text);
    }
}
