// Stand-in for UnityEngine.Networking (UnityWebRequest and its handlers over HttpClient; the UNET classes as idle holders) and UnityEngine.WWW/WWWForm.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine.Networking
{
    /// <summary>Fetches a URL on a worker thread: http(s) through HttpClient, file:// and plain paths from disk.</summary>
    internal static class WebFetch
    {
        internal static readonly HttpClient sClient = new HttpClient();

        internal sealed class Response
        {
            public long Code;
            public string Error;
            public bool NetworkError;
            public Dictionary<string, string> Headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        }

        internal static bool IsFile(string url, out string path)
        {
            path = url;
            if (url.StartsWith("file://", StringComparison.OrdinalIgnoreCase))
            {
                path = Uri.UnescapeDataString(new Uri(url).LocalPath);
                return true;
            }
            return !url.Contains("://");
        }

        /// <summary>
        /// Runs the request, handing the body to 'sink' chunk by chunk (after 'length' with the content length if known).
        /// </summary>
        internal static async Task<Response> Run(string method, string url, byte[] body, string contentType, Dictionary<string, string> headers,
            int chunkSize, Action<long> length, Func<byte[], int, bool> sink, CancellationToken cancel)
        {
            Response response = new Response();
            try
            {
                string path;
                if (IsFile(url, out path))
                {
                    if (!File.Exists(path))
                    {
                        response.Code = 0;
                        response.NetworkError = true;
                        response.Error = "Cannot connect to destination host";
                        return response;
                    }
                    using (FileStream fs = File.OpenRead(path))
                    {
                        length(fs.Length);
                        await Pump(fs, chunkSize, sink, cancel);
                    }
                    response.Code = 0;
                    return response;
                }
                using (HttpRequestMessage request = new HttpRequestMessage(new HttpMethod(method), url))
                {
                    if (body != null)
                    {
                        request.Content = new ByteArrayContent(body);
                        if (contentType != null)
                        {
                            request.Content.Headers.TryAddWithoutValidation("Content-Type", contentType);
                        }
                    }
                    foreach (KeyValuePair<string, string> h in headers)
                    {
                        if (!request.Headers.TryAddWithoutValidation(h.Key, h.Value) && request.Content != null)
                        {
                            request.Content.Headers.Remove(h.Key);
                            request.Content.Headers.TryAddWithoutValidation(h.Key, h.Value);
                        }
                    }
                    using (HttpResponseMessage message = await sClient.SendAsync(request, HttpCompletionOption.ResponseHeadersRead, cancel))
                    {
                        response.Code = (long)message.StatusCode;
                        foreach (KeyValuePair<string, IEnumerable<string>> h in message.Headers)
                        {
                            response.Headers[h.Key] = string.Join(", ", h.Value);
                        }
                        foreach (KeyValuePair<string, IEnumerable<string>> h in message.Content.Headers)
                        {
                            response.Headers[h.Key] = string.Join(", ", h.Value);
                        }
                        if (message.Content.Headers.ContentLength.HasValue)
                        {
                            length(message.Content.Headers.ContentLength.Value);
                        }
                        using (Stream s = await message.Content.ReadAsStreamAsync(cancel))
                        {
                            await Pump(s, chunkSize, sink, cancel);
                        }
                        if (response.Code >= 400)
                        {
                            response.Error = "HTTP/" + message.Version.ToString(2) + " " + response.Code + " " + message.ReasonPhrase;
                        }
                    }
                }
            }
            catch (OperationCanceledException)
            {
                response.NetworkError = true;
                response.Error = "Request aborted";
            }
            catch (Exception e) when (e is HttpRequestException || e is IOException || e is UriFormatException || e is InvalidOperationException || e is UnauthorizedAccessException)
            {
                response.NetworkError = true;
                response.Error = e is HttpRequestException ? "Cannot connect to destination host" : e.Message;
            }
            return response;
        }

        private static async Task Pump(Stream s, int chunkSize, Func<byte[], int, bool> sink, CancellationToken cancel)
        {
            byte[] buffer = new byte[chunkSize > 0 ? chunkSize : 16 * 1024];
            int n;
            while ((n = await s.ReadAsync(buffer, 0, buffer.Length, cancel)) > 0)
            {
                if (!sink(buffer, n))
                {
                    throw new IOException("The download handler refused the data.");
                }
            }
        }
    }

    public class DownloadHandler : IDisposable
    {
        /// <summary>Set once the request has delivered all its data.</summary>
        public bool isDone { get; internal set; }

        protected virtual bool ReceiveData(byte[] data, int dataLength)
        {
            return true;
        }

        protected virtual void ReceiveContentLength(int contentLength)
        {
        }

        protected virtual void CompleteContent()
        {
        }

        protected virtual float GetProgress()
        {
            return 0f;
        }

        internal virtual int ChunkSize
        {
            get { return 16 * 1024; }
        }

        internal bool Receive(byte[] data, int dataLength) { return ReceiveData(data, dataLength); }
        internal void ContentLength(long length) { ReceiveContentLength((int)Math.Min(length, int.MaxValue)); }
        internal void Complete() { CompleteContent(); isDone = true; }
        internal float Progress { get { return GetProgress(); } }

        /// <summary>
        /// Dispose does nothing in this stub, unlike Unity, which frees the handler's native
        /// memory; the same holds for UploadHandler.Dispose.
        /// </summary>
        public void Dispose()
        {
        }
    }

    /// <summary>Keeps the whole body in memory.</summary>
    public sealed class DownloadHandlerBuffer : DownloadHandler
    {
        private readonly MemoryStream mBuffer = new MemoryStream();
        private long mLength = -1;

        protected override bool ReceiveData(byte[] data, int dataLength)
        {
            lock (mBuffer)
            {
                mBuffer.Write(data, 0, dataLength);
            }
            return true;
        }

        protected override void ReceiveContentLength(int contentLength)
        {
            mLength = contentLength;
        }

        protected override float GetProgress()
        {
            if (isDone)
            {
                return 1f;
            }
            lock (mBuffer)
            {
                return mLength > 0 ? (float)mBuffer.Length / mLength : 0f;
            }
        }
    }

    /// <summary>Hands the body to its subclass's ReceiveData in chunks the size of the given buffer.</summary>
    public class DownloadHandlerScript : DownloadHandler
    {
        private readonly int mChunkSize;

        public DownloadHandlerScript()
        {
            mChunkSize = 16 * 1024;
        }

        public DownloadHandlerScript(byte[] preallocatedBuffer)
        {
            // Only the buffer's length is used in this stub, as the chunk size, and the data comes
            // in a buffer that Pump allocates; Unity instead passes the data to ReceiveData in the
            // preallocated buffer itself.
            mChunkSize = preallocatedBuffer != null && preallocatedBuffer.Length > 0 ? preallocatedBuffer.Length : 16 * 1024;
        }

        internal override int ChunkSize
        {
            get { return mChunkSize; }
        }
    }

    public class UploadHandler : IDisposable
    {
        public byte[] data { get; protected set; }
        public string contentType { get; set; }

        public void Dispose()
        {
        }
    }

    public sealed class UploadHandlerRaw : UploadHandler
    {
        public UploadHandlerRaw(byte[] data)
        {
            this.data = data;
        }
    }

    /// <summary>Completes (for yield and 'completed') once its request is done.</summary>
    public class UnityWebRequestAsyncOperation : AsyncOperation
    {
        internal UnityWebRequest mRequest;

        public override bool isDone
        {
            get
            {
                // The operation's own completion is marked only when this getter is read after the
                // request has finished, for example by a yield polling it. In Unity the engine
                // marks it when the request ends, without any polling.
                if (mRequest.isDone && !base.isDone)
                {
                    Complete();
                }
                return mRequest.isDone;
            }
        }

        public override float progress
        {
            get { return mRequest.isDone ? 1f : mRequest.downloadProgress; }
        }
    }

    public class UnityWebRequest : IDisposable
    {
        public const string kHttpVerbGET = "GET";
        public const string kHttpVerbPUT = "PUT";

        private readonly Dictionary<string, string> mHeaders = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        private readonly CancellationTokenSource mCancel = new CancellationTokenSource();
        private volatile bool mDone;
        private volatile bool mSent;
        private WebFetch.Response mResponse;
        private UnityWebRequestAsyncOperation mOperation;

        public UnityWebRequest()
        {
            method = kHttpVerbGET;
        }

        public UnityWebRequest(string url) : this()
        {
            this.url = url;
        }

        public UnityWebRequest(string url, string method) : this(url)
        {
            this.method = method;
        }

        public UnityWebRequest(string url, string method, DownloadHandler downloadHandler, UploadHandler uploadHandler) : this(url, method)
        {
            this.downloadHandler = downloadHandler;
            this.uploadHandler = uploadHandler;
        }

        public static UnityWebRequest Put(string uri, byte[] bodyData)
        {
            return new UnityWebRequest(uri, kHttpVerbPUT, new DownloadHandlerBuffer(), new UploadHandlerRaw(bodyData));
        }

        public string url { get; set; }
        public string method { get; set; }
        public DownloadHandler downloadHandler { get; set; }
        public UploadHandler uploadHandler { get; set; }
        public bool disposeDownloadHandlerOnDispose { get; set; } = true;
        public bool disposeUploadHandlerOnDispose { get; set; } = true;
        public int timeout { get; set; }

        public bool isDone
        {
            get { return mDone; }
        }

        public long responseCode
        {
            get { return mDone && mResponse != null ? mResponse.Code : -1; }
        }

        public string error
        {
            get { return mDone && mResponse != null ? mResponse.Error : null; }
        }

        public bool isNetworkError
        {
            get { return mDone && mResponse != null && mResponse.NetworkError; }
        }

        public float downloadProgress
        {
            get
            {
                if (mDone)
                {
                    return 1f;
                }
                return mSent && downloadHandler != null ? downloadHandler.Progress : 0f;
            }
        }

        public void SetRequestHeader(string name, string value)
        {
            mHeaders[name] = value;
        }

        /// <summary>Starts the request on a worker thread; the operation completes when the whole response has arrived.</summary>
        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            // A second call returns the first operation in this stub, unlike Unity, which throws
            // InvalidOperationException when a request is sent twice.
            if (mOperation != null)
            {
                return mOperation;
            }
            mOperation = new UnityWebRequestAsyncOperation();
            mOperation.mRequest = this;
            mSent = true;
            DownloadHandler handler = downloadHandler;
            byte[] body = uploadHandler != null ? uploadHandler.data : null;
            string contentType = uploadHandler != null ? uploadHandler.contentType : null;
            // Headers, body, URL and method are copied here, so changes made after sending are
            // ignored; Unity throws when they are changed after the request has been sent.
            Dictionary<string, string> headers = new Dictionary<string, string>(mHeaders);
            if (timeout > 0)
            {
                mCancel.CancelAfter(TimeSpan.FromSeconds(timeout));
            }
            string requestUrl = url;
            string requestMethod = method;
            Task.Run(async () =>
            {
                // Content length, data chunks and completion reach the download handler on a
                // worker thread in this stub, unlike Unity, which calls a handler's ReceiveData,
                // ReceiveContentLength and CompleteContent on the main thread.
                WebFetch.Response response = await WebFetch.Run(requestMethod, requestUrl, body, contentType, headers,
                    handler != null ? handler.ChunkSize : 16 * 1024,
                    length => { if (handler != null) { handler.ContentLength(length); } },
                    (data, n) => handler == null || handler.Receive(data, n),
                    mCancel.Token);
                if (handler != null)
                {
                    handler.Complete();
                }
                mResponse = response;
                mDone = true;
            });
            return mOperation;
        }

        public void Abort()
        {
            mCancel.Cancel();
        }

        public void Dispose()
        {
            mCancel.Cancel();
            if (disposeDownloadHandlerOnDispose && downloadHandler != null)
            {
                downloadHandler.Dispose();
            }
            if (disposeUploadHandlerOnDispose && uploadHandler != null)
            {
                uploadHandler.Dispose();
            }
        }
    }

    public class NetworkConnection
    {
        public int hostId { get; set; } = -1;
        public int connectionId { get; set; } = -1;
    }

    public static class NetworkServer
    {
        public static bool active { get; internal set; }
        public static bool localClientActive { get; internal set; }
    }

    public class NetworkClient
    {
        public static bool active { get; internal set; }

        public NetworkConnection connection { get; internal set; } = new NetworkConnection();
    }

    public static class NetworkTransport
    {
        private static readonly long sStart = System.Diagnostics.Stopwatch.GetTimestamp();

        /// <summary>Milliseconds since start, as the transport stamps its messages.</summary>
        public static int GetNetworkTimestamp()
        {
            return (int)((System.Diagnostics.Stopwatch.GetTimestamp() - sStart) * 1000 / System.Diagnostics.Stopwatch.Frequency);
        }

        /// <summary>The delay since a remote timestamp; with no connection, the local clock difference.</summary>
        public static int GetRemoteDelayTimeMS(int hostId, int connectionId, int remoteTime, out byte error)
        {
            error = 0;
            return GetNetworkTimestamp() - remoteTime;
        }
    }

    public class NetworkManager : MonoBehaviour
    {
        public static NetworkManager singleton { get; private set; }

        public NetworkClient client { get; protected set; } = new NetworkClient();

        public NetworkManager()
        {
            singleton = this;
        }
    }

    /// <summary>A networked component: never spawned on a server or client here.</summary>
    public class NetworkBehaviour : MonoBehaviour
    {
        private uint mDirtyBits;

        public bool isServer { get; internal set; }
        public bool isClient { get; internal set; }
        public bool hasAuthority { get; internal set; }

        protected uint syncVarDirtyBits
        {
            get { return mDirtyBits; }
        }

        public void SetDirtyBit(uint dirtyBit)
        {
            mDirtyBits |= dirtyBit;
        }

        public virtual void OnStartServer()
        {
        }

        public virtual void OnStartClient()
        {
        }

        public virtual bool OnSerialize(NetworkWriter writer, bool initialState)
        {
            return false;
        }

        public virtual void OnDeserialize(NetworkReader reader, bool initialState)
        {
        }

        public virtual int GetNetworkChannel()
        {
            return 0;
        }

        public virtual float GetNetworkSendInterval()
        {
            return 0.1f;
        }
    }

    /// <summary>Writes values in order (little-endian; strings as UTF-8 with a 16-bit length).</summary>
    public class NetworkWriter
    {
        private readonly MemoryStream mStream = new MemoryStream();
        private readonly BinaryWriter mWriter;

        public NetworkWriter()
        {
            mWriter = new BinaryWriter(mStream, Encoding.UTF8);
        }

        public short Position
        {
            get { return (short)mStream.Position; }
        }

        public void Write(int value) { mWriter.Write(value); }
        public void Write(float value) { mWriter.Write(value); }

        public void Write(string value)
        {
            byte[] bytes = Encoding.UTF8.GetBytes(value ?? "");
            mWriter.Write((ushort)bytes.Length);
            mWriter.Write(bytes);
        }
    }

    public class NetworkReader
    {
        private readonly BinaryReader mReader;

        public int ReadInt32() { return mReader.ReadInt32(); }
        public float ReadSingle() { return mReader.ReadSingle(); }

        public string ReadString()
        {
            int length = mReader.ReadUInt16();
            return Encoding.UTF8.GetString(mReader.ReadBytes(length));
        }
    }
}

namespace UnityEngine
{
    using UnityEngine.Networking;

    /// <summary>Form fields for a WWW POST (sent url-encoded).</summary>
    public class WWWForm
    {
        private readonly List<KeyValuePair<string, string>> mFields = new List<KeyValuePair<string, string>>();

        public void AddField(string fieldName, string value)
        {
            mFields.Add(new KeyValuePair<string, string>(fieldName, value ?? ""));
        }

        public byte[] data
        {
            get
            {
                StringBuilder sb = new StringBuilder();
                foreach (KeyValuePair<string, string> f in mFields)
                {
                    if (sb.Length > 0)
                    {
                        sb.Append('&');
                    }
                    sb.Append(WWW.EscapeURL(f.Key)).Append('=').Append(WWW.EscapeURL(f.Value));
                }
                return Encoding.UTF8.GetBytes(sb.ToString());
            }
        }

        public Dictionary<string, string> headers
        {
            get { return new Dictionary<string, string> { { "Content-Type", "application/x-www-form-urlencoded" } }; }
        }
    }

    /// <summary>Fetches a URL (GET, or POST with a form) on a worker thread; done when the whole response has arrived.</summary>
    public class WWW : CustomYieldInstruction, IDisposable
    {
        private readonly MemoryStream mBody = new MemoryStream();
        private readonly CancellationTokenSource mCancel = new CancellationTokenSource();
        private volatile bool mDone;
        private string mError;
        private long mLength = -1;

        public WWW(string url) : this(url, null, null)
        {
        }

        public WWW(string url, WWWForm form) : this(url, form.data, form.headers)
        {
        }

        public WWW(string url, byte[] postData, Dictionary<string, string> headers)
        {
            this.url = url;
            string method = postData != null ? "POST" : "GET";
            string contentType = null;
            Dictionary<string, string> requestHeaders = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            if (headers != null)
            {
                foreach (KeyValuePair<string, string> h in headers)
                {
                    if (string.Equals(h.Key, "Content-Type", StringComparison.OrdinalIgnoreCase))
                    {
                        contentType = h.Value;
                    }
                    else
                    {
                        requestHeaders[h.Key] = h.Value;
                    }
                }
            }
            Task.Run(async () =>
            {
                WebFetch.Response response = await WebFetch.Run(method, url, postData, contentType, requestHeaders, 16 * 1024,
                    length => { mLength = length; },
                    (data, n) => { lock (mBody) { mBody.Write(data, 0, n); } return true; },
                    mCancel.Token);
                mError = response.Error;
                mDone = true;
            });
        }

        public string url { get; private set; }

        public bool isDone
        {
            get { return mDone; }
        }

        /// <summary>Null while running and when it succeeded.</summary>
        public string error
        {
            get { return mDone ? mError : null; }
        }

        public byte[] bytes
        {
            get
            {
                if (!mDone)
                {
                    return new byte[0];
                }
                lock (mBody)
                {
                    return mBody.ToArray();
                }
            }
        }

        public string text
        {
            get { return mDone ? Encoding.UTF8.GetString(bytes) : ""; }
        }

        public Texture2D texture
        {
            get
            {
                Texture2D tex = new Texture2D(2, 2);
                if (mDone)
                {
                    tex.LoadImage(bytes);
                }
                return tex;
            }
        }

        public Texture2D textureNonReadable
        {
            // In this stub this is the same readable texture that 'texture' gives, unlike Unity,
            // whose texture here cannot be read from script.
            get { return texture; }
        }

        public override bool keepWaiting
        {
            get { return !mDone; }
        }

        public static string EscapeURL(string s)
        {
            return System.Net.WebUtility.UrlEncode(s);
        }

        public void Dispose()
        {
            mCancel.Cancel();
        }
    }
}
