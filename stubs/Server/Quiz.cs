// The backend's quiz endpoints: a lesson's quizzes, and the students' results after each answer
// and at the end, kept in the store.
using System.Linq;
using System.Text.Json;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;

namespace StandIn.Server
{
    public static class Quiz
    {
        public static void Map(WebApplication app, Store store)
        {
            app.MapGet("/{lessonId}/quizzes", (string lessonId) =>
                Results.Json(store.Quizzes.TryGetValue(lessonId, out JsonElement quizzes) ? quizzes : JsonSerializer.SerializeToElement(new object[0])));
            foreach (string endpoint in new[] { "quizQuestionResult", "quizFinalResult" })
            {
                bool final = endpoint == "quizFinalResult";
                app.MapPost("/" + endpoint, async (HttpRequest request) =>
                {
                    IFormCollection form = await ServerStandIn.Form(request);
                    if (string.IsNullOrEmpty(form["studentName"]) || !int.TryParse(form["points"], out int points)
                        || !int.TryParse(form["trueCount"], out int trueCount) || !int.TryParse(form["falseCount"], out int falseCount)
                        || final && (string.IsNullOrEmpty(form["quizId"]) || string.IsNullOrEmpty(form["courseId"])))
                        return Results.Json(new { success = false, message = "Missing fields" }, statusCode: 400);
                    var result = new QuizResult
                    {
                        studentName = form["studentName"], points = points, trueCount = trueCount, falseCount = falseCount,
                        quizId = form["quizId"], courseId = form["courseId"], final = final
                    };
                    store.Locked(() =>
                    {
                        store.QuizResults.Add(result);
                        return result;
                    });
                    return Results.Json(new { success = true, message = "Result saved" });
                });
            }
        }
    }
}
