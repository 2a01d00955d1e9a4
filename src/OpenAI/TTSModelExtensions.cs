/*
 * Maps each TTSModel value to its OpenAI text-to-speech model id string.
 */
namespace OpenAI
{
    public static class TTSModelExtensions
    {
        public static string EnumToString(this TTSModel model)
        {
            switch (model)
            {
                case TTSModel.TTS_1:
                    return "tts-1";
                case TTSModel.TTS_1_HD:
                    return "tts-1-hd";
                // Unlisted values, such as a cast integer, are logged and fall back to "tts-1", so
                // a string is always returned.
                default:
                    UnityEngine.Debug.Log($"{model.ToString()} is not a valid TTSModel.");
                    return "tts-1";
            }
        }
    }
}
