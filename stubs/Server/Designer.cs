// The backend's layout endpoints (scene/…): a teacher's saved classroom layouts, each listed
// through a reference to it, their objects, and the pictures taken of them.
using System;
using System.IO;
using System.Linq;
using System.Text.Json;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;

namespace StandIn.Server
{
    public static class Designer
    {
        static object Scene(Layout layout)
        {
            return new { layout._id, layout.name, layout.data, status = "active", layout.createdAt, layout.updatedAt, layout.newPics, layout.oldPics };
        }

        static IResult NotFound()
        {
            return Results.Json(new { success = false, message = "Scene not found" }, statusCode: 404);
        }

        public static void Map(WebApplication app, Store store)
        {
            app.MapPost("/scene/save-scene", async (HttpRequest request) =>
            {
                JsonElement body = await JsonSerializer.DeserializeAsync<JsonElement>(request.Body);
                string now = DateTime.UtcNow.ToString("o");
                var layout = new Layout
                {
                    _id = Guid.NewGuid().ToString("N").Substring(8), referenceId = Guid.NewGuid().ToString("N").Substring(8),
                    teacherId = Rooms.Text(body, "teacherId"), name = Rooms.Text(body, "configName"),
                    data = body.GetProperty("configData").Clone(), createdAt = now, updatedAt = now
                };
                store.Locked(() => { store.Layouts.Add(layout); return layout; });
                return Results.Json(new { success = true, sceneId = layout._id });
            });

            app.MapPost("/scene/update-scene", async (HttpRequest request) =>
            {
                JsonElement body = await JsonSerializer.DeserializeAsync<JsonElement>(request.Body);
                return store.Locked(() =>
                {
                    Layout layout = store.Layouts.FirstOrDefault(l => l._id == Rooms.Text(body, "sceneId"));
                    if (layout == null)
                        return NotFound();
                    layout.name = Rooms.Text(body, "configName");
                    layout.data = body.GetProperty("configData").Clone();
                    layout.updatedAt = DateTime.UtcNow.ToString("o");
                    return Results.Json(new { success = true, message = "Scene updated" });
                });
            });

            app.MapDelete("/scene/delete-scene/{id}", (string id) => store.Locked(() =>
                store.Layouts.RemoveAll(l => l._id == id) > 0 ? Results.Json(new { success = true, message = "Scene deleted" }) : NotFound()));

            app.MapGet("/scene/get-scene/{userId}", (string userId) => Results.Json(store.Locked(() =>
                store.Layouts.Where(l => l.teacherId == userId).Select(l => new
                {
                    _id = l.referenceId, l.teacherId, sceneId = Scene(l), isGlobalReference = false, l.createdAt, l.updatedAt
                }).ToList())));

            app.MapGet("/scene/get-scene-by-id/{id}", (string id) => store.Locked(() =>
            {
                Layout layout = store.Layouts.FirstOrDefault(l => l._id == id);
                return layout == null ? NotFound() : Results.Json(new { success = true, scene = Scene(layout) });
            }));

            // The pictures replace the layout's earlier ones, which stay listed as old.
            app.MapPost("/scene/save-scene-pic/{id}", async (string id, HttpRequest request) =>
            {
                IFormCollection form = await ServerStandIn.Form(request);
                var files = form.Files.GetFiles("scenePics").Select(f =>
                {
                    var bytes = new MemoryStream();
                    f.CopyTo(bytes);
                    return (name: id + "/" + Path.GetFileName(f.FileName), bytes: bytes.ToArray());
                }).ToList();
                return store.Locked(() =>
                {
                    Layout layout = store.Layouts.FirstOrDefault(l => l._id == id);
                    if (layout == null)
                        return NotFound();
                    layout.oldPics = layout.newPics;
                    layout.newPics = files.Select(f => $"{request.Scheme}://{request.Host}/scene-pics/{f.name}").ToList();
                    foreach (var f in files)
                        store.Pictures[f.name] = f.bytes;
                    return Results.Json(new { success = true, layout.newPics });
                });
            });

            app.MapGet("/scene-pics/{id}/{name}", (string id, string name) => store.Locked(() =>
                store.Pictures.TryGetValue(id + "/" + name, out byte[] png) ? Results.File(png, "image/png") : Results.NotFound()));
        }
    }
}
