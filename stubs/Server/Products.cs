// The backend's product catalogue and environment kit, the demo server's objects and the media
// host's model files: a product's model is a small glTF binary and its texture a 1x1 PNG, both
// made when asked for.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;

namespace StandIn.Server
{
    public static class Products
    {
        const string MediaUrl = "https://media.example/models/";
        const string Png = "iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAYAAAAfFcSJAAAADUlEQVR42mNkYPhfDwAChwGA60e6kgAAAABJRU5ErkJggg==";

        static object View(Product p)
        {
            string model = MediaUrl + p.file + ".glb";
            return new { p._id, p.name, p.category, url = model, webUrl = model, texture = MediaUrl + p.file + ".png" };
        }

        static IResult Categories(IEnumerable<Product> products)
        {
            return Results.Json(products.Select(p => p.category).Distinct().Select(c => new { name = c }));
        }

        public static void Map(WebApplication app, Store store)
        {
            Func<string, bool, List<Product>> ofCompany = (company, environment) =>
                store.Locked(() => store.Products.Where(p => p.company == company && p.environment == environment).ToList());
            Func<string, string> lessonCompany = courseId => store.Locked(() => store.FindLesson(courseId)?.company);
            Func<string, string> userCompany = userId => store.Locked(() => store.Users.FirstOrDefault(u => u.userid == userId)?.company);

            app.MapGet("/company/get-categories/{courseId}", (string courseId) =>
            {
                string company = lessonCompany(courseId);
                return company == null ? Results.NotFound() : Categories(ofCompany(company, false));
            });

            app.MapGet("/company/get-by-category/{courseId}/{category}", (string courseId, string category) =>
            {
                string company = lessonCompany(courseId);
                return company == null ? Results.NotFound() : Results.Json(ofCompany(company, false).Where(p => p.category == category).Select(View));
            });

            app.MapGet("/scene/get-categories/{userId}", (string userId) =>
            {
                string company = userCompany(userId);
                return company == null ? Results.NotFound() : Categories(ofCompany(company, true));
            });

            app.MapGet("/scene/get-objects/{userId}", (string userId) =>
            {
                string company = userCompany(userId);
                return company == null ? Results.NotFound() : Results.Json(ofCompany(company, true).Select(View));
            });

            app.MapGet("/company/get-demo-objects", () => Results.Json(ofCompany("demo", false).Select(View)));

            app.MapGet("/models/{file}", (string file) =>
            {
                string name = Path.GetFileNameWithoutExtension(file);
                if (!store.Locked(() => store.Products.Any(p => p.file == name)))
                    return Results.NotFound();
                if (file.EndsWith(".png"))
                    return Results.Bytes(Convert.FromBase64String(Png), "image/png");
                return file.EndsWith(".glb") ? Results.Bytes(Glb(name), "model/gltf-binary") : Results.NotFound();
            });
        }

        // A glTF binary holding one scene with one node named after the model.
        static byte[] Glb(string name)
        {
            string json = "{\"asset\":{\"version\":\"2.0\"},\"scene\":0,\"scenes\":[{\"nodes\":[0]}],\"nodes\":[{\"name\":\"" + name + "\"}]}";
            byte[] chunk = Encoding.UTF8.GetBytes(json.PadRight((json.Length + 3) / 4 * 4));
            var glb = new MemoryStream();
            var w = new BinaryWriter(glb);
            w.Write(0x46546C67);
            w.Write(2);
            w.Write(12 + 8 + chunk.Length);
            w.Write(chunk.Length);
            w.Write(0x4E4F534A);
            w.Write(chunk);
            return glb.ToArray();
        }
    }
}
