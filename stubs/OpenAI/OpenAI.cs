// Stand-in for the OpenAI Unity package: the types the code names.
namespace OpenAI
{
    public enum TTSModel
    {
        TTS_1,
        TTS_1_HD
    }

    public class OpenAIApi
    {
        public OpenAIApi(string apiKey)
        {
        }
    }
}
