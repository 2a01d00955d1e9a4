// The backend's lesson and room endpoints: the lesson list with each room's state, the room
// password and Photon id a teacher sets, and the user list a room reports.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;

namespace StandIn.Server
{
    public static class Rooms
    {
        internal static string Text(JsonElement body, string name)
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

            app.MapPut("/photon/updateRoomPassword", async (HttpRequest request) =>
            {
                JsonElement body = await JsonSerializer.DeserializeAsync<JsonElement>(request.Body);
                return Update(store, Text(body, "courseId"), "Password updated", l => l.roomPassword = Text(body, "password") ?? "");
            });

            app.MapPost("/photon/setPhotonId", async (HttpRequest request) =>
            {
                JsonElement body = await JsonSerializer.DeserializeAsync<JsonElement>(request.Body);
                return Update(store, Text(body, "canvas_id"), "Photon id saved", l => l.photon_id = Text(body, "photon_id") ?? "");
            });

            // A room with users in it is active; an empty list closes it.
            app.MapPost("/photon/roomInfo", async (HttpRequest request) =>
            {
                JsonElement body = await JsonSerializer.DeserializeAsync<JsonElement>(request.Body);
                return Update(store, Text(body, "currentCourseID"), "Room info saved", l =>
                {
                    l.users = body.TryGetProperty("users", out JsonElement users) && users.ValueKind == JsonValueKind.Array
                        ? users.EnumerateArray().Select(u => u.GetString()).ToList() : new List<string>();
                    l.roomStatus = l.users.Count > 0 ? "active" : "false";
                });
            });

            app.MapGet("/activate-room/{id}/{password?}", (string id) => Update(store, id, "Room active", l => l.roomStatus = "active"));
            app.MapGet("/deactivate-room/{id}", (string id) => Update(store, id, "Room false", l => l.roomStatus = "false"));
        }

        // Changes the lesson of that course id, or answers 404.
        static IResult Update(Store store, string courseId, string message, Action<Lesson> change)
        {
            return store.Locked(() =>
            {
                Lesson lesson = store.FindLesson(courseId);
                if (lesson == null)
                    return Results.Json(new { success = false, message = "Course not found" }, statusCode: 404);
                change(lesson);
                return Results.Json(new { success = true, message });
            });
        }
    }
}
