// The backend's classroom board endpoints: a course's posters (with each image's size), slide
// decks, videos and chalkboard recordings; and the media hosts' files, made on request.
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;

namespace StandIn.Server
{
    public static class Boards
    {
        public static void Map(WebApplication app, Store store)
        {
            app.MapGet("/company/course/{id}/posters", (string id) => Results.Json(Course(store, id).posters.Select((url, i) =>
            {
                MediaFile file = store.Files.FirstOrDefault(f => f.url == url);
                return new { url, width = file?.width ?? 0, height = file?.height ?? 0, _id = id + "-poster-" + i };
            })));
            app.MapGet("/company/course/{id}/slides", (string id) => Results.Json(Course(store, id).slides.Select((images, i) => new
            {
                _id = id + "-slide-" + i, images
            })));
            app.MapGet("/company/course/{id}/videos", (string id) => Results.Json(Course(store, id).videos.Select((url, i) => new
            {
                url, _id = id + "-video-" + i
            })));
            app.MapGet("/canvas/get-records/{id}", (string id) => Results.Json(Course(store, id).records));

            app.MapGet("/uploads/{**path}", (HttpRequest request) =>
            {
                MediaFile file = store.Files.FirstOrDefault(f =>
                {
                    var url = new Uri(f.url);
                    return url.Authority == request.Host.Value && url.AbsolutePath == request.Path.Value;
                });
                if (file == null)
                    return Results.NotFound();
                return file.url.EndsWith(".mp4") ? Results.Bytes(Mp4(), "video/mp4") : Results.Bytes(Png(file.width, file.height), "image/png");
            }).RequireHost("media.example", "slides.example");
        }

        static CourseBoards Course(Store store, string id)
        {
            return store.Boards.FirstOrDefault(b => b.course == id) ?? new CourseBoards();
        }

        // A blank (transparent) RGBA image of that size.
        static byte[] Png(int width, int height)
        {
            var png = new MemoryStream();
            png.Write(new byte[] { 137, 80, 78, 71, 13, 10, 26, 10 });
            var header = new MemoryStream();
            header.Write(BigEndian(width));
            header.Write(BigEndian(height));
            header.Write(new byte[] { 8, 6, 0, 0, 0 });
            Chunk(png, "IHDR", header.ToArray());
            var pixels = new MemoryStream();
            using (var zlib = new ZLibStream(pixels, CompressionLevel.Optimal, true))
                zlib.Write(new byte[(width * 4 + 1) * height]);
            Chunk(png, "IDAT", pixels.ToArray());
            Chunk(png, "IEND", new byte[0]);
            return png.ToArray();
        }

        static void Chunk(Stream png, string type, byte[] data)
        {
            byte[] typed = Encoding.ASCII.GetBytes(type).Concat(data).ToArray();
            png.Write(BigEndian(data.Length));
            png.Write(typed);
            uint crc = 0xFFFFFFFF;
            foreach (byte b in typed)
            {
                crc ^= b;
                for (int k = 0; k < 8; k++)
                    crc = (crc & 1) != 0 ? (crc >> 1) ^ 0xEDB88320 : crc >> 1;
            }
            png.Write(BigEndian((int)~crc));
        }

        static byte[] BigEndian(int value)
        {
            return new[] { (byte)(value >> 24), (byte)(value >> 16), (byte)(value >> 8), (byte)value };
        }

        // An MP4 holding only its file type box and an empty media data box.
        static byte[] Mp4()
        {
            return BigEndian(24).Concat(Encoding.ASCII.GetBytes("ftypisom")).Concat(BigEndian(0x200)).Concat(Encoding.ASCII.GetBytes("isommp41"))
                .Concat(BigEndian(8)).Concat(Encoding.ASCII.GetBytes("mdat")).ToArray();
        }
    }
}
