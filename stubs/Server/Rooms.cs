// The backend's lesson and room endpoints: the lesson list with each room's state, the room
// password and Photon id a teacher sets, and the user list a room reports.
using System.Linq;
using System.Text.Json;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;

namespace StandIn.Server
{
    public static class Rooms
    {
        static JsonElement Body(HttpRequest request)
        {
            return JsonSerializer.DeserializeAsync<JsonElement>(request.Body).AsTask().GetAwaiter().GetResult();
        }

        static string Text(JsonElement body, string name)
        {
            return body.TryGetProperty(name, out JsonElement v) && v.ValueKind == JsonValueKind.String ? v.GetString() : null;
        }

        public static void Map(WebApplication app, Store store)
        {
            app.MapPost("/get-active-rooms", async (HttpRequest request) =>
            {
                IFormCollection form = await ServerStandIn.Form(request);
                return store.Locked(() =>
                {
                    Account user = store.FindUser(form["email"]);
                    if (user == null)
                        return Results.Json(new { success = false, message = "User not found" }, statusCode: 404);
                    Company company = store.FindCompany(user.company);
                    string role = user.roles.Contains("TeacherEnrollment") ? "teacher" : "student";
                    var lessons = store.Lessons.Where(l => l.company == user.company).Select(l => new
                    {
                        l._id, l.name, l.status, l.canvas_id, role, l.roomStatus, l.roomPassword, company.gptKey, company.photonToken,
                        l.photon_id, l.isClassModuleActive, l.isQuizModuleActive, l.isMinigameModuleActive, l.isMrModuleActive, l.type
                    });
                    return Results.Json(new { lessons });
                });
            });

            app.MapPut("/photon/updateRoomPassword", (HttpRequest request) =>
            {
                JsonElement body = Body(request);
                return store.Locked(() =>
                {
                    Lesson lesson = store.FindLesson(Text(body, "courseId"));
                    if (lesson == null)
                        return Results.Json(new { success = false, message = "Course not found" }, statusCode: 404);
                    lesson.roomPassword = Text(body, "password") ?? "";
                    return Results.Json(new { success = true, message = "Password updated" });
                });
            });

            app.MapPost("/photon/setPhotonId", (HttpRequest request) =>
            {
                JsonElement body = Body(request);
                return store.Locked(() =>
                {
                    Lesson lesson = store.FindLesson(Text(body, "canvas_id"));
                    if (lesson == null)
                        return Results.Json(new { success = false, message = "Course not found" }, statusCode: 404);
                    lesson.photon_id = Text(body, "photon_id") ?? "";
                    return Results.Json(new { success = true, message = "Photon id saved" });
                });
            });

            // A room with users in it is active; an empty list closes it.
            app.MapPost("/photon/roomInfo", (HttpRequest request) =>
            {
                JsonElement body = Body(request);
                return store.Locked(() =>
                {
                    Lesson lesson = store.FindLesson(Text(body, "currentCourseID"));
                    if (lesson == null)
                        return Results.Json(new { success = false, message = "Course not found" }, statusCode: 404);
                    lesson.users = body.TryGetProperty("users", out JsonElement users) && users.ValueKind == JsonValueKind.Array
                        ? users.EnumerateArray().Select(u => u.GetString()).ToList() : new System.Collections.Generic.List<string>();
                    lesson.roomStatus = lesson.users.Count > 0 ? "active" : "false";
                    return Results.Json(new { success = true, message = "Room info saved" });
                });
            });

            app.MapGet("/activate-room/{id}", (string id) => SetStatus(store, id, "active"));
            app.MapGet("/deactivate-room/{id}", (string id) => SetStatus(store, id, "false"));
        }

        static IResult SetStatus(Store store, string id, string status)
        {
            return store.Locked(() =>
            {
                Lesson lesson = store.FindLesson(id);
                if (lesson == null)
                    return Results.Json(new { success = false, message = "Course not found" }, statusCode: 404);
                lesson.roomStatus = status;
                return Results.Json(new { success = true, message = "Room " + status });
            });
        }
    }
}
