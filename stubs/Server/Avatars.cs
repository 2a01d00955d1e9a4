// The avatar model host the Ready Player Me loader fetches from: a small glTF binary, made here,
// for each avatar it holds (the seeded models and those users saved).
using System;
using System.Linq;
using System.Text;
using System.Text.Json;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;

namespace StandIn.Server
{
    public static class Avatars
    {
        public const string ModelHost = "models.readyplayer.me";

        public static void Map(WebApplication app, Store store)
        {
            app.MapGet("/{id}.glb", (HttpRequest request, string id) =>
            {
                bool held = request.Host.Host == ModelHost && store.Locked(() =>
                    store.AvatarModels.Contains(id) || store.Users.Any(u => u.avatar == id || u.avatar.EndsWith("/" + id + ".glb")));
                return held ? Results.Bytes(Model(id), "model/gltf-binary") : Results.NotFound();
            });
        }

        // A glTF 2.0 binary: the header and one JSON chunk naming the avatar.
        static byte[] Model(string id)
        {
            byte[] json = Encoding.UTF8.GetBytes(JsonSerializer.Serialize(new { asset = new { version = "2.0", generator = "avatar " + id } }));
            int padded = (json.Length + 3) / 4 * 4;
            byte[] glb = Enumerable.Repeat((byte)' ', 20 + padded).ToArray();
            Encoding.ASCII.GetBytes("glTF").CopyTo(glb, 0);
            BitConverter.GetBytes(2).CopyTo(glb, 4);
            BitConverter.GetBytes(glb.Length).CopyTo(glb, 8);
            BitConverter.GetBytes(padded).CopyTo(glb, 12);
            Encoding.ASCII.GetBytes("JSON").CopyTo(glb, 16);
            json.CopyTo(glb, 20);
            return glb;
        }
    }
}
