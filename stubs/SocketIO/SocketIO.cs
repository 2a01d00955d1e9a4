// Stand-in for the SocketIOUnity asset and the SocketIOClient it bundles: a socket.io client
// (Engine.IO 4 over System.Net.WebSockets.ClientWebSocket) with the members the code calls. It
// reconnects after a drop, as the real client does; STANDIN_SERVER points it at the server
// stand-in, passing the original host on in X-Original-Host. OnUnityThread handlers run on the
// frame loop. UnityStandIn.SocketIOStandIn.Reset ends every client, as quitting the player does.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.WebSockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SocketIOClient;
using SocketIOClient.Newtonsoft.Json;
using UnityEngine;
using UnityStandIn;

namespace SocketIOClient
{
    public enum EngineIO { V3 = 3, V4 = 4 }

    public class SocketIOOptions
    {
        public Dictionary<string, string> Query { get; set; }
        public EngineIO EIO { get; set; } = EngineIO.V4;
        public SocketIOClient.Transport.TransportProtocol Transport { get; set; }
    }

    // An event's arguments; ToString gives them as a JSON array.
    public class SocketIOResponse
    {
        /// <summary>
        /// Holds the arguments only; the real SocketIOResponse also hands them out typed through
        /// GetValue, which this stub lacks.
        /// </summary>
        readonly JArray arguments;

        public SocketIOResponse(JArray arguments)
        {
            this.arguments = arguments;
        }

        public override string ToString()
        {
            return arguments.ToString(Formatting.None);
        }
    }
}

namespace SocketIOClient.Transport
{
    public enum TransportProtocol { Polling, WebSocket }
}

namespace SocketIOClient.Newtonsoft.Json
{
    public class NewtonsoftJsonSerializer
    {
        public string Serialize(object[] data)
        {
            return JsonConvert.SerializeObject(data);
        }
    }
}

namespace UnityStandIn
{
    public static class SocketIOStandIn
    {
        internal static readonly object gate = new object();
        internal static readonly List<SocketIOUnity> clients = new List<SocketIOUnity>();

        // Ends every client without raising its events; the start calls it before each boot.
        public static void Reset()
        {
            lock (gate)
            {
                foreach (SocketIOUnity client in clients)
                    client.End();
                clients.Clear();
            }
        }
    }
}

public class SocketIOUnity
{
    readonly Uri target;
    readonly string originalHost;
    readonly Dictionary<string, Action<SocketIOResponse>> handlers = new Dictionary<string, Action<SocketIOResponse>>();
    readonly SemaphoreSlim sending = new SemaphoreSlim(1, 1);
    ClientWebSocket socket;
    volatile bool closing;
    bool ended;

    public SocketIOUnity(Uri uri, SocketIOOptions options)
    {
        // The query always asks for the websocket transport and options.Transport is never read,
        // so this stub cannot fall back to long polling as SocketIOClient can; V3 is only passed
        // on as EIO=3, and the server is still expected to ping as in Engine.IO 4.
        var query = new Dictionary<string, string> { { "EIO", ((int)options.EIO).ToString() }, { "transport", "websocket" } };
        foreach (var pair in options.Query ?? new Dictionary<string, string>())
            query[pair.Key] = pair.Value;
        string path = "/socket.io/?" + string.Join("&", query.Select(p => Uri.EscapeDataString(p.Key) + "=" + Uri.EscapeDataString(p.Value)));
        Uri baseUri = UnityEngine.Networking.UnityWebRequest.StandInTarget(uri, out originalHost);
        // Only the scheme and authority of the given URI are kept, so a path such as a namespace
        // is dropped and every client joins the default namespace with the bare "40" packet;
        // SocketIOClient connects to the namespace given in the URI path.
        target = new Uri((baseUri.Scheme == "https" ? "wss://" : "ws://") + baseUri.Authority + path);
    }

    public NewtonsoftJsonSerializer JsonSerializer { get; set; } = new NewtonsoftJsonSerializer();
    public bool Connected { get; private set; }

    public event EventHandler OnConnected;
    public event EventHandler<string> OnError;
    public event EventHandler<string> OnDisconnected;
    public event EventHandler<int> OnReconnectAttempt;
    public event EventHandler OnPing;
    public event EventHandler<TimeSpan> OnPong;

    public void Connect()
    {
        closing = false;
        lock (SocketIOStandIn.gate)
            SocketIOStandIn.clients.Add(this);
        Task.Run(Run);
    }

    internal void End()
    {
        ended = true;
        closing = true;
        socket?.Abort();
    }

    public void Disconnect()
    {
        closing = true;
        if (!Connected)
            return;
        Send("41");
        Connected = false;
        socket.Abort();
        Raise(() => OnDisconnected?.Invoke(this, "io client disconnect"));
    }

    public void OnUnityThread(string eventName, Action<SocketIOResponse> callback)
    {
        handlers[eventName] = response => Engine.Post(() => callback(response));
    }

    public Task EmitAsync(string eventName, params object[] data)
    {
        Emit(eventName, data);
        return Task.CompletedTask;
    }

    public void Emit(string eventName, params object[] data)
    {
        if (Connected)
            Send("42" + JsonSerializer.Serialize(new object[] { eventName }.Concat(data).ToArray()));
    }

    // Connects, and after a drop tries again, one second more each time up to five.
    async Task Run()
    {
        for (int attempt = 0; !closing; attempt++)
        {
            if (attempt > 0)
            {
                await Task.Delay(Math.Min(attempt, 5) * 1000);
                if (closing)
                    break;
                Raise(() => OnReconnectAttempt?.Invoke(this, attempt));
            }
            try
            {
                await Session();
            }
            catch (Exception e)
            {
                if (!Connected && attempt == 0)
                    Raise(() => OnError?.Invoke(this, e.Message));
            }
            if (Connected)
            {
                attempt = 0;
                Connected = false;
                Raise(() => OnDisconnected?.Invoke(this, "transport close"));
            }
        }
    }

    // One connection: the Engine.IO handshake, the namespace connect, then packets until it closes.
    async Task Session()
    {
        socket = new ClientWebSocket();
        if (originalHost != null)
            socket.Options.SetRequestHeader("X-Original-Host", originalHost);
        await socket.ConnectAsync(target, CancellationToken.None);
        var buffer = new byte[64 * 1024];
        while (socket.State == WebSocketState.Open)
        {
            var message = new StringBuilder();
            WebSocketReceiveResult result;
            do
            {
                result = await socket.ReceiveAsync(new ArraySegment<byte>(buffer), CancellationToken.None);
                message.Append(Encoding.UTF8.GetString(buffer, 0, result.Count));
            }
            while (!result.EndOfMessage && result.MessageType != WebSocketMessageType.Close);
            if (result.MessageType == WebSocketMessageType.Close)
                break;
            string packet = message.ToString();
            if (packet.StartsWith("0"))
            {
                Send("40");
            }
            else if (packet == "2")
            {
                var clock = System.Diagnostics.Stopwatch.StartNew();
                Raise(() => OnPing?.Invoke(this, EventArgs.Empty));
                Send("3");
                Raise(() => OnPong?.Invoke(this, clock.Elapsed));
            }
            else if (packet.StartsWith("40"))
            {
                Connected = true;
                Raise(() => OnConnected?.Invoke(this, EventArgs.Empty));
            }
            else if (packet.StartsWith("41"))
            {
                closing = true;
                Connected = false;
                Raise(() => OnDisconnected?.Invoke(this, "io server disconnect"));
                break;
            }
            else if (packet.StartsWith("42"))
            {
                JArray arguments = JArray.Parse(packet.Substring(2));
                string name = (string)arguments[0];
                arguments.RemoveAt(0);
                if (handlers.TryGetValue(name, out Action<SocketIOResponse> handler))
                    Raise(() => handler(new SocketIOResponse(arguments)));
            }
        }
    }

    void Send(string packet)
    {
        sending.Wait();
        try
        {
            socket.SendAsync(new ArraySegment<byte>(Encoding.UTF8.GetBytes(packet)), WebSocketMessageType.Text, true, CancellationToken.None).GetAwaiter().GetResult();
        }
        catch (Exception e)
        {
            Debug.LogError("socket send failed: " + e.Message);
        }
        finally
        {
            sending.Release();
        }
    }

    // A handler's fault is logged, as the real client's event loop does, and the connection goes on.
    void Raise(Action raise)
    {
        lock (SocketIOStandIn.gate)
        {
            if (ended)
                return;
            try
            {
                raise();
            }
            catch (Exception e)
            {
                Debug.LogError(e.ToString());
            }
        }
    }
}
