// The MR viewer's server side: socket.io (Engine.IO 4 over WebSocket) with the joinRoom and
// closeRoom events, the web portal's push of an event to a lesson's room, and the imaging files
// the portal holds (NIfTI volumes, two segmentation zips, a DICOM series zip), made here by code.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net.WebSockets;
using System.Text;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;

namespace StandIn.Server
{
    public static class Mr
    {
        public class Socket
        {
            public WebSocket webSocket;
            public string sid;
            readonly SemaphoreSlim gate = new SemaphoreSlim(1, 1);

            public async Task Send(string packet)
            {
                await gate.WaitAsync();
                try
                {
                    await webSocket.SendAsync(Encoding.UTF8.GetBytes(packet), WebSocketMessageType.Text, true, CancellationToken.None);
                }
                catch (Exception)
                {
                }
                finally
                {
                    gate.Release();
                }
            }
        }

        // Each room's sockets, by room name (a lesson's course id).
        public static readonly Dictionary<string, HashSet<Socket>> Rooms = new Dictionary<string, HashSet<Socket>>();
        static readonly List<Socket> sockets = new List<Socket>();

        public static void Map(WebApplication app, Store store)
        {
            lock (Rooms)
            {
                Rooms.Clear();
                sockets.Clear();
            }
            store.Imaging["uploads/mr/brain.nii.gz"] = Gzip(Nifti((x, y, z) => Math.Max(0, 255 - 32 * (int)Math.Sqrt((x - 8) * (x - 8) + (y - 8) * (y - 8) + (z - 8) * (z - 8)))));
            store.Imaging["deneme.nii.gz"] = store.Imaging["uploads/mr/brain.nii.gz"];
            store.Imaging["uploads/mr/brain-seg.zip"] = Zip(Enumerable.Range(1, 3).ToDictionary(i => $"segment{i}.nii",
                i => Nifti((x, y, z) => x / 4 == i && y / 4 == 1 ? 1 : 0)));
            store.Imaging["uploads/mr/brain-seg2.zip"] = Zip(Enumerable.Range(4, 2).ToDictionary(i => $"segment{i}.nii",
                i => Nifti((x, y, z) => x / 4 == i - 3 && y / 4 == 2 ? 1 : 0)));
            store.Imaging["uploads/dicom/head"] = Zip(Enumerable.Range(1, 3).ToDictionary(i => $"head/slice{i}.dcm",
                i => new byte[128].Concat(Encoding.ASCII.GetBytes("DICM")).ToArray()));
            byte[] patient = Nifti((x, y, z) => (x + y + z) * 5);
            foreach (Company company in store.Companies)
                store.Imaging[$"unity-nifti-patients/p1/{company.name}"] = patient;

            app.UseWebSockets();
            app.Map("/socket.io/", async context =>
            {
                if (!context.WebSockets.IsWebSocketRequest || context.Request.Query["EIO"] != "4")
                {
                    context.Response.StatusCode = 400;
                    return;
                }
                await Serve(new Socket { webSocket = await context.WebSockets.AcceptWebSocketAsync(), sid = Guid.NewGuid().ToString("N") },
                    app.Lifetime.ApplicationStopping);
            });

            // The web portal sends an event with its arguments (a JSON array) to a room.
            app.MapPost("/socket.io/emit/{room}/{name}", async (string room, string name, HttpRequest request) =>
            {
                JsonElement args = await JsonSerializer.DeserializeAsync<JsonElement>(request.Body);
                if (args.ValueKind != JsonValueKind.Array)
                    return Results.BadRequest(new { message = "arguments must be a JSON array" });
                Socket[] members;
                lock (Rooms)
                    members = Rooms.TryGetValue(room, out HashSet<Socket> set) ? set.ToArray() : new Socket[0];
                string packet = "42[" + JsonSerializer.Serialize(name) + string.Concat(args.EnumerateArray().Select(a => "," + a.GetRawText())) + "]";
                foreach (Socket s in members)
                    await s.Send(packet);
                return Results.Json(new { delivered = members.Length });
            });

            app.MapGet("/uploads/{**path}", (string path) => File(store, "uploads/" + path));
            app.MapGet("/deneme.nii.gz", () => File(store, "deneme.nii.gz"));
            app.MapGet("/unity-nifti-patients/{id}/{company}", (string id, string company) => File(store, $"unity-nifti-patients/{id}/{company}"));
        }

        static IResult File(Store store, string path)
        {
            return store.Imaging.TryGetValue(path, out byte[] data) ? Results.Bytes(data, "application/octet-stream") : Results.NotFound();
        }

        // Ends every connection, as a network drop would.
        public static void DropAll()
        {
            lock (Rooms)
                foreach (Socket s in sockets)
                    s.webSocket.Abort();
        }

        // Until the socket closes or the server stops.
        static async Task Serve(Socket socket, CancellationToken stopping)
        {
            lock (Rooms)
                sockets.Add(socket);
            try
            {
                // An Engine.IO 4 server sends a ping every pingInterval. A client that follows the
                // protocol closes the connection when no ping comes within pingInterval plus
                // pingTimeout. This stub never pings and ignores pongs, so such a client drops the
                // link after about 45 seconds.
                await socket.Send("0" + JsonSerializer.Serialize(new { socket.sid, upgrades = new string[0], pingInterval = 25000, pingTimeout = 20000, maxPayload = 1000000 }));
                var buffer = new byte[64 * 1024];
                while (socket.webSocket.State == WebSocketState.Open)
                {
                    WebSocketReceiveResult result = await socket.webSocket.ReceiveAsync(buffer, stopping);
                    if (result.MessageType == WebSocketMessageType.Close)
                        break;
                    string packet = Encoding.UTF8.GetString(buffer, 0, result.Count);
                    if (packet == "40")
                        await socket.Send("40" + JsonSerializer.Serialize(new { socket.sid }));
                    else if (packet == "41")
                        break;
                    else if (packet.StartsWith("42"))
                        OnEvent(socket, JsonSerializer.Deserialize<JsonElement[]>(packet.Substring(2)));
                }
            }
            catch (Exception e) when (e is WebSocketException || e is OperationCanceledException)
            {
            }
            finally
            {
                lock (Rooms)
                {
                    sockets.Remove(socket);
                    foreach (HashSet<Socket> room in Rooms.Values)
                        room.Remove(socket);
                }
            }
        }

        // joinRoom puts the socket in the lesson's room; closeRoom empties and removes that room.
        static void OnEvent(Socket socket, JsonElement[] packet)
        {
            string name = packet[0].GetString();
            string room = packet.Length > 1 ? packet[1].ToString() : "";
            lock (Rooms)
            {
                if (name == "joinRoom")
                {
                    if (!Rooms.TryGetValue(room, out HashSet<Socket> members))
                        Rooms[room] = members = new HashSet<Socket>();
                    members.Add(socket);
                }
                else if (name == "closeRoom")
                {
                    Rooms.Remove(room);
                }
            }
        }

        // A 16-voxel cube of unsigned bytes as a NIfTI-1 file.
        static byte[] Nifti(Func<int, int, int, int> voxel)
        {
            const int n = 16;
            var bytes = new byte[352 + n * n * n];
            BitConverter.GetBytes(348).CopyTo(bytes, 0);
            short[] dim = { 3, n, n, n, 1, 1, 1, 1 };
            for (int i = 0; i < dim.Length; i++)
                BitConverter.GetBytes(dim[i]).CopyTo(bytes, 40 + i * 2);
            BitConverter.GetBytes((short)2).CopyTo(bytes, 70);
            BitConverter.GetBytes((short)8).CopyTo(bytes, 72);
            for (int i = 0; i < 4; i++)
                BitConverter.GetBytes(1f).CopyTo(bytes, 76 + i * 4);
            BitConverter.GetBytes(352f).CopyTo(bytes, 108);
            Encoding.ASCII.GetBytes("n+1\0").CopyTo(bytes, 344);
            for (int i = 0; i < n * n * n; i++)
                bytes[352 + i] = (byte)Math.Clamp(voxel(i % n, i / n % n, i / (n * n)), 0, 255);
            return bytes;
        }

        static byte[] Gzip(byte[] data)
        {
            var output = new MemoryStream();
            using (var gz = new GZipStream(output, CompressionLevel.Optimal))
                gz.Write(data, 0, data.Length);
            return output.ToArray();
        }

        static byte[] Zip(Dictionary<string, byte[]> files)
        {
            var output = new MemoryStream();
            using (var zip = new ZipArchive(output, ZipArchiveMode.Create))
                foreach (var file in files)
                    using (Stream entry = zip.CreateEntry(file.Key).Open())
                        entry.Write(file.Value, 0, file.Value.Length);
            return output.ToArray();
        }
    }
}
