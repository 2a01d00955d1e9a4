// The backend's account endpoints: login and register (both sides), the portal's register,
// company keys, logout state and avatars.
using System;
using System.Text.Json;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;

namespace StandIn.Server
{
    public static class Accounts
    {
        static object Reply(bool success, string message, Account user = null, Company company = null)
        {
            if (user == null)
                return new { success, message };
            return new
            {
                success,
                message,
                user = new
                {
                    user.username, user.email, user.company, companyName = company?.name ?? "", user.avatar, user.isPaid,
                    user.isClassModuleActive, user.isMrModuleActive, user.isQuizModuleActive, user.isMinigameModuleActive,
                    user.isLogin, user.hasActivePackage, user.numberOfPeople, user.userid, user.roles
                }
            };
        }

        public static void Map(WebApplication app, Store store)
        {
            app.MapPost("/login", async (HttpRequest request) =>
            {
                IFormCollection form = await ServerStandIn.Form(request);
                return Results.Json(store.Locked(() =>
                {
                    Account user = store.FindUser(form["email"]);
                    if (user == null)
                        return Reply(false, "User not found");
                    if (user.password != form["password"])
                        return Reply(false, "Wrong password");
                    if (user.isLogin)
                        return Reply(false, "This account is already logged in");
                    user.isLogin = true;
                    return Reply(true, "Login successful", user, store.FindCompany(user.company));
                }));
            });

            app.MapPost("/register", async (HttpRequest request) =>
            {
                IFormCollection form = await ServerStandIn.Form(request);
                return Results.Json(store.Locked(() =>
                {
                    string email = form["email"], name = form["name"], password = form["password"];
                    if (string.IsNullOrEmpty(name) || !email.Contains("@") || string.IsNullOrEmpty(password))
                        return Reply(false, "Name, e-mail and password are required");
                    if (password != form["repassword"])
                        return Reply(false, "Passwords do not match");
                    if (store.FindUser(email) != null || store.FindUser(name) != null)
                        return Reply(false, "User already exists");
                    var user = new Account
                    {
                        userid = Guid.NewGuid().ToString("N"), username = name, email = email, password = password,
                        company = store.Companies[0].id, avatar = form["avatar"].ToString(),
                        roles = new[] { request.Host.Host == ServerStandIn.PortalHost ? "StudentEnrollment" : "TeacherEnrollment" }
                    };
                    store.Users.Add(user);
                    return Reply(true, "Registration successful");
                }));
            });

            app.MapPost("/login-sqlite", async (HttpRequest request) =>
            {
                IFormCollection form = await ServerStandIn.Form(request);
                using (var db = store.Open())
                {
                    object password = Store.Scalar(db, "SELECT password FROM users WHERE username = $u", ("$u", form["username"].ToString()));
                    if (password == null)
                        return Results.Json(Reply(false, "User not found"));
                    if ((string)password != form["password"])
                        return Results.Json(Reply(false, "Wrong password"));
                    var user = new Account { username = form["username"], email = form["username"] };
                    return Results.Json(Reply(true, "Login successful", user));
                }
            });

            app.MapPost("/register-sqlite", async (HttpRequest request) =>
            {
                IFormCollection form = await ServerStandIn.Form(request);
                string name = form["username"], password = form["password"];
                if (string.IsNullOrEmpty(name) || string.IsNullOrEmpty(password))
                    return Results.Json(Reply(false, "Username and password are required"));
                using (var db = store.Open())
                {
                    int added = Store.Run(db, "INSERT OR IGNORE INTO users (username, password) VALUES ($u, $p)", ("$u", name), ("$p", password));
                    return Results.Json(added == 1 ? Reply(true, "Registration successful") : Reply(false, "User already exists"));
                }
            });

            app.MapGet("/company/{key}/{company}", (string key, string company) =>
            {
                Company c = store.FindCompany(company);
                string value = c == null ? null : key switch
                {
                    "get-gpt-key" => c.gptKey,
                    "get-photon-token" => c.photonToken,
                    "get-ip" => c.ip,
                    "get-port" => c.port,
                    _ => null
                };
                return value == null ? Results.NotFound() : Results.Text(value);
            });

            app.MapPost("/user/userlogout", async (HttpRequest request) =>
            {
                IFormCollection form = await ServerStandIn.Form(request);
                return store.Locked(() =>
                {
                    Account user = store.FindUser(form["username"]);
                    if (user == null)
                        return Results.Json(Reply(false, "User not found"), statusCode: 404);
                    user.isLogin = form["isLoggedIn"] == "true";
                    return Results.Json(Reply(true, user.isLogin ? "Logged in" : "Logged out"));
                });
            });

            app.MapGet("/user/get-avatar/{name}", (string name) =>
            {
                Account user = store.Locked(() => store.FindUser(name));
                return user == null ? Results.Json(new { success = false }, statusCode: 404) : Results.Json(new { success = true, user.avatar });
            });

            app.MapPost("/user/save-avatar", async (HttpRequest request) =>
            {
                JsonElement body = await JsonSerializer.DeserializeAsync<JsonElement>(request.Body);
                string userId = body.TryGetProperty("userId", out var u) ? u.GetString() : null;
                string avatarId = body.TryGetProperty("avatarId", out var a) ? a.GetString() : null;
                return store.Locked(() =>
                {
                    Account user = userId == null ? null : store.FindUser(userId);
                    if (user == null || string.IsNullOrEmpty(avatarId))
                        return Results.Json(Reply(false, "User or avatar missing"), statusCode: 400);
                    user.avatar = avatarId;
                    return Results.Json(Reply(true, "Avatar saved"));
                });
            });
        }
    }
}
