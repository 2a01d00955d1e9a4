// Stand-in for UnityEngine.Networking: UnityWebRequest does real HTTP. The setting
// STANDIN_SERVER (a loopback URL) points every host at the server stand-in, keeping path and
// query and passing the original host on in the X-Original-Host header.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace UnityEngine
{
    public class WWWForm
    {
        internal readonly List<KeyValuePair<string, string>> fields = new List<KeyValuePair<string, string>>();
        internal readonly List<(string name, byte[] data, string fileName, string mime)> files = new List<(string, byte[], string, string)>();

        public void AddField(string fieldName, string value)
        {
            fields.Add(new KeyValuePair<string, string>(fieldName, value ?? ""));
        }

        public void AddField(string fieldName, int i)
        {
            AddField(fieldName, i.ToString());
        }

        public void AddBinaryData(string fieldName, byte[] contents, string fileName = null, string mimeType = null)
        {
            files.Add((fieldName, contents, fileName ?? "file.dat", mimeType ?? "application/octet-stream"));
        }

        public Dictionary<string, string> headers
        {
            // The multipart type carries no boundary parameter here, unlike Unity, which appends
            // the boundary that its multipart body uses.
            get { return new Dictionary<string, string> { { "Content-Type", files.Count > 0 ? "multipart/form-data" : "application/x-www-form-urlencoded" } }; }
        }

        public byte[] data
        {
            // Always the url-encoded fields, even when files were added, so the binary parts are
            // left out here. Unity returns the multipart body in that case.
            get { return Encoding.UTF8.GetBytes(string.Join("&", fields.Select(f => Uri.EscapeDataString(f.Key) + "=" + Uri.EscapeDataString(f.Value)))); }
        }
    }
}

namespace UnityEngine.Networking
{
    public class UnityWebRequestAsyncOperation : AsyncOperation
    {
        public UnityWebRequest webRequest { get; internal set; }
    }

    public class UploadHandler : IDisposable
    {
        public byte[] data { get; protected set; }
        public string contentType { get; set; }

        public void Dispose()
        {
        }
    }

    public class UploadHandlerRaw : UploadHandler
    {
        public UploadHandlerRaw(byte[] data)
        {
            this.data = data;
        }
    }

    public class DownloadHandler : IDisposable
    {
        internal byte[] bytes;

        public byte[] data { get { return bytes; } }
        public string text { get { return bytes == null ? null : Encoding.UTF8.GetString(bytes); } }
        public bool isDone { get; internal set; }
        public string error { get; internal set; }

        public void Dispose()
        {
        }
    }

    public class DownloadHandlerBuffer : DownloadHandler
    {
    }

    public class DownloadHandlerTexture : DownloadHandler
    {
        public DownloadHandlerTexture()
        {
        }

        public DownloadHandlerTexture(bool readable)
        {
        }

        public Texture2D texture { get { return Decode(data); } }

        public static Texture2D GetContent(UnityWebRequest www)
        {
            return Decode(www.downloadHandler?.data);
        }

        static Texture2D Decode(byte[] data)
        {
            var tex = new Texture2D(2, 2);
            tex.LoadImage(data);
            return tex;
        }
    }

    public static class UnityWebRequestTexture
    {
        public static UnityWebRequest GetTexture(string uri)
        {
            return new UnityWebRequest(uri, UnityWebRequest.kHttpVerbGET, new DownloadHandlerTexture(), null);
        }

        public static UnityWebRequest GetTexture(string uri, bool nonReadable)
        {
            return GetTexture(uri);
        }
    }

    public class UnityWebRequest : IDisposable
    {
        public const string kHttpVerbGET = "GET";
        public const string kHttpVerbPOST = "POST";
        public const string kHttpVerbPUT = "PUT";
        public const string kHttpVerbDELETE = "DELETE";

        public enum Result { InProgress, Success, ConnectionError, ProtocolError, DataProcessingError }

        static readonly HttpClient client = new HttpClient(new HttpClientHandler { AllowAutoRedirect = true, UseCookies = false });

        readonly Dictionary<string, string> headers = new Dictionary<string, string>();
        readonly Dictionary<string, string> responseHeaders = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        UnityWebRequestAsyncOperation operation;

        public UnityWebRequest()
        {
        }

        public UnityWebRequest(string url)
        {
            this.url = url;
        }

        public UnityWebRequest(string url, string method)
        {
            this.url = url;
            this.method = method;
        }

        public UnityWebRequest(string url, string method, DownloadHandler downloadHandler, UploadHandler uploadHandler)
        {
            this.url = url;
            this.method = method;
            this.downloadHandler = downloadHandler;
            this.uploadHandler = uploadHandler;
        }

        public string url { get; set; }
        public Uri uri { get { return new Uri(url); } }
        public string method { get; set; } = kHttpVerbGET;
        public UploadHandler uploadHandler { get; set; }
        public DownloadHandler downloadHandler { get; set; }
        public int timeout { get; set; }
        public long responseCode { get; private set; }
        public string error { get; private set; }
        public Result result { get; private set; } = Result.InProgress;
        public bool isDone { get { return result != Result.InProgress; } }
        public bool isNetworkError { get { return result == Result.ConnectionError; } }
        public bool isHttpError { get { return result == Result.ProtocolError; } }

        public static UnityWebRequest Get(string uri)
        {
            return new UnityWebRequest(uri, kHttpVerbGET, new DownloadHandlerBuffer(), null);
        }

        public static UnityWebRequest Delete(string uri)
        {
            return new UnityWebRequest(uri, kHttpVerbDELETE, new DownloadHandlerBuffer(), null);
        }

        public static UnityWebRequest Post(string uri, WWWForm form)
        {
            var request = new UnityWebRequest(uri, kHttpVerbPOST, new DownloadHandlerBuffer(), null);
            request.form = form;
            return request;
        }

        // Unity sends a string body of Post as a url-encoded form body.
        public static UnityWebRequest Post(string uri, string postData)
        {
            var request = new UnityWebRequest(uri, kHttpVerbPOST, new DownloadHandlerBuffer(), new UploadHandlerRaw(Encoding.UTF8.GetBytes(postData ?? "")));
            request.uploadHandler.contentType = "application/x-www-form-urlencoded";
            return request;
        }

        public static UnityWebRequest Post(string uri, string postData, string contentType)
        {
            UnityWebRequest request = Post(uri, postData);
            request.uploadHandler.contentType = contentType;
            return request;
        }

        public static UnityWebRequest Put(string uri, string bodyData)
        {
            return Put(uri, Encoding.UTF8.GetBytes(bodyData ?? ""));
        }

        public static UnityWebRequest Put(string uri, byte[] bodyData)
        {
            return new UnityWebRequest(uri, kHttpVerbPUT, new DownloadHandlerBuffer(), new UploadHandlerRaw(bodyData));
        }

        WWWForm form;

        public void SetRequestHeader(string name, string value)
        {
            headers[name] = value;
        }

        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            // A second call returns the first operation in this stub, unlike Unity, which throws
            // InvalidOperationException when a request is sent again.
            if (operation != null)
                return operation;
            operation = new UnityWebRequestAsyncOperation { webRequest = this };
            HttpRequestMessage message;
            try
            {
                message = BuildMessage();
            }
            catch (Exception e)
            {
                Fail(Result.ConnectionError, e.Message);
                return operation;
            }
            Task.Run(async () =>
            {
                try
                {
                    // A timeout of 0 means 60 seconds here, unlike Unity, where 0 means no timeout
                    // at all.
                    using (var cts = new System.Threading.CancellationTokenSource(TimeSpan.FromSeconds(timeout > 0 ? timeout : 60)))
                    using (HttpResponseMessage response = await client.SendAsync(message, cts.Token))
                    {
                        byte[] body = await response.Content.ReadAsByteArrayAsync();
                        foreach (var h in response.Headers.Concat(response.Content.Headers))
                            responseHeaders[h.Key] = string.Join(",", h.Value);
                        responseCode = (long)response.StatusCode;
                        if (downloadHandler != null)
                        {
                            downloadHandler.bytes = body;
                            downloadHandler.isDone = true;
                        }
                        if (responseCode >= 400)
                            Fail(Result.ProtocolError, $"HTTP/1.1 {responseCode} {response.ReasonPhrase}");
                        else
                            Finish(Result.Success, null);
                    }
                }
                catch (Exception e)
                {
                    Fail(Result.ConnectionError, e is TaskCanceledException ? "Request timeout" : "Cannot connect to destination host");
                }
            });
            return operation;
        }

        // With STANDIN_SERVER set, a web address the code names is pointed at it with the same path
        // and query; its original host is given back for the X-Original-Host header.
        internal static Uri StandInTarget(Uri target, out string originalHost)
        {
            string server = Environment.GetEnvironmentVariable("STANDIN_SERVER");
            originalHost = null;
            if (string.IsNullOrEmpty(server) || (target.Scheme != "http" && target.Scheme != "https"))
                return target;
            originalHost = target.Authority;
            return new Uri(new Uri(server.TrimEnd('/') + "/"), target.PathAndQuery.TrimStart('/'));
        }

        HttpRequestMessage BuildMessage()
        {
            Uri target = StandInTarget(new Uri(url), out string originalHost);
            var message = new HttpRequestMessage(new HttpMethod(method), target);
            if (originalHost != null)
                message.Headers.TryAddWithoutValidation("X-Original-Host", originalHost);
            string contentType = null;
            headers.TryGetValue("Content-Type", out contentType);
            if (form != null)
            {
                if (form.files.Count > 0)
                {
                    var multipart = new MultipartFormDataContent();
                    foreach (var f in form.fields)
                        multipart.Add(new StringContent(f.Value), f.Key);
                    foreach (var f in form.files)
                    {
                        var part = new ByteArrayContent(f.data);
                        part.Headers.TryAddWithoutValidation("Content-Type", f.mime);
                        multipart.Add(part, f.name, f.fileName);
                    }
                    message.Content = multipart;
                }
                else
                {
                    message.Content = new FormUrlEncodedContent(form.fields);
                }
            }
            else if (uploadHandler?.data != null)
            {
                message.Content = new ByteArrayContent(uploadHandler.data);
                message.Content.Headers.TryAddWithoutValidation("Content-Type", contentType ?? uploadHandler.contentType ?? "application/octet-stream");
            }
            foreach (var h in headers)
            {
                if (h.Key.Equals("Content-Type", StringComparison.OrdinalIgnoreCase))
                    continue;
                if (!message.Headers.TryAddWithoutValidation(h.Key, h.Value))
                    message.Content?.Headers.TryAddWithoutValidation(h.Key, h.Value);
            }
            return message;
        }

        void Fail(Result r, string message)
        {
            Finish(r, message);
        }

        void Finish(Result r, string message)
        {
            error = message;
            result = r;
            operation.CompleteFromThread();
        }

        /// <summary>
        /// Empty in this stub, so a running request keeps going and its handlers are left as they
        /// are. Unity instead aborts an unfinished request and by default disposes its handlers.
        /// </summary>
        public void Dispose()
        {
        }
    }
}
