// The GPT board's endpoints: the backend's chat, and the OpenAI host's completions and speech.
// Answers are made from the question; speech is 16-bit mono PCM at 24 kHz, a tone a letter.
using System;
using System.Linq;
using System.Text.Json;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;

namespace StandIn.Server
{
    public static class Gpt
    {
        public const string OpenAIHost = "api.openai.com";

        static IResult Refused(HttpRequest request)
        {
            if (request.Host.Host != OpenAIHost)
                return Results.NotFound();
            string auth = request.Headers.Authorization.ToString();
            // Any key after "Bearer " passes here, while the OpenAI API answers 401 to a key it
            // does not know.
            if (!auth.StartsWith("Bearer ") || auth.Length == 7)
                return Results.Json(new { error = new { message = "You didn't provide an API key.", type = "invalid_request_error" } }, statusCode: 401);
            return null;
        }

        static string[] Words(string text)
        {
            return text.Split(new[] { ' ', '?', '!', '.', ',' }, StringSplitOptions.RemoveEmptyEntries);
        }

        public static void Map(WebApplication app)
        {
            app.MapPost("/user/chat", async (HttpRequest request) =>
            {
                string question = (await ServerStandIn.Form(request))["message"].ToString().Trim();
                if (question.Length == 0)
                    return Results.BadRequest("message is required");
                string[] words = Words(question);
                string longest = words.OrderByDescending(w => w.Length).First();
                return Results.Text($"You asked \"{question}\" ({words.Length} words). The key word is \"{longest}\": {longest.Length} letters, {longest.Count(c => "aeiouAEIOU".Contains(c))} vowels.");
            });

            app.MapPost("/v1/completions", async (HttpRequest request) =>
            {
                if (Refused(request) is IResult refused)
                    return refused;
                JsonElement body = await JsonSerializer.DeserializeAsync<JsonElement>(request.Body);
                string[] words = Words(body.GetProperty("prompt").GetString());
                int max = body.TryGetProperty("max_tokens", out JsonElement m) ? m.GetInt32() : 16;
                // No model runs here. The text is the prompt's words read from the last one back,
                // repeated until there are max_tokens words: prompt "red blue green" with
                // max_tokens 4 gives " green blue red green". Usage counts words, where OpenAI
                // counts tokens.
                string text = " " + string.Join(" ", Enumerable.Range(0, max).Select(i => words[words.Length - 1 - i % words.Length]));
                return Results.Json(new
                {
                    id = "cmpl-" + Guid.NewGuid().ToString("N"), @object = "text_completion", created = DateTimeOffset.UtcNow.ToUnixTimeSeconds(),
                    model = body.GetProperty("model").GetString(),
                    choices = new[] { new { text, index = 0, logprobs = (object)null, finish_reason = "length" } },
                    usage = new { prompt_tokens = words.Length, completion_tokens = max, total_tokens = words.Length + max }
                });
            });

            app.MapPost("/v1/tts", async (HttpRequest request) =>
            {
                if (Refused(request) is IResult refused)
                    return refused;
                JsonElement body = await JsonSerializer.DeserializeAsync<JsonElement>(request.Body);
                string text = body.TryGetProperty("text", out JsonElement t) ? t.GetString() : "";
                if (string.IsNullOrWhiteSpace(text))
                    return Results.Json(new { error = new { message = "text is required", type = "invalid_request_error" } }, statusCode: 400);
                const int perLetter = 1200;
                var pcm = new byte[text.Length * perLetter * 2];
                for (int i = 0; i < text.Length; i++)
                {
                    double hz = char.IsLetterOrDigit(text[i]) ? 200 + char.ToLowerInvariant(text[i]) % 32 * 20 : 0;
                    for (int n = 0; n < perLetter; n++)
                        BitConverter.TryWriteBytes(pcm.AsSpan((i * perLetter + n) * 2), (short)(8000 * Math.Sin(2 * Math.PI * hz * n / 24000)));
                }
                return Results.Bytes(pcm, "audio/pcm");
            });
        }
    }
}
