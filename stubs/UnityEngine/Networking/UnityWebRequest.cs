// Stand-in for Unity's UnityWebRequest and UnityWebRequestAsyncOperation (UnityEngine.Networking);
// written for this project, not Unity's code. Real HTTP with System.Net.Http on a worker thread; the
// answer is delivered on the main thread through Engine.Post, so a request completes on a later frame.
// Env UNITY_SERVER_BASE (e.g. http://127.0.0.1:5123) replaces scheme and host of every URL whose host
// ends in ".example", path and query kept. A failure to connect is a ConnectionError, never an exception.
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine.Networking
{
    public class UnityWebRequest : IDisposable
    {
        public enum Result
        {
            InProgress,
            Success,
            ConnectionError,
            ProtocolError,
            DataProcessingError
        }

        public const string kHttpVerbGET = "GET";
        public const string kHttpVerbPOST = "POST";

        private static readonly HttpClient DirectClient = new HttpClient(new SocketsHttpHandler { UseProxy = false, UseCookies = false })
        {
            Timeout = Timeout.InfiniteTimeSpan
        };
        private static readonly HttpClient ProxiedClient = new HttpClient(new SocketsHttpHandler { UseCookies = false })
        {
            Timeout = Timeout.InfiniteTimeSpan
        };
        private static int _inFlight;
        private static int _generation;

        private readonly Dictionary<string, string> _requestHeaders = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        private UnityWebRequestAsyncOperation _operation;

        static UnityWebRequest()
        {
            Engine.Resetting += () => Interlocked.Increment(ref _generation);
        }

        public UnityWebRequest(string url, string method, DownloadHandler downloadHandler, UploadHandler uploadHandler)
        {
            this.url = url;
            this.method = method;
            this.downloadHandler = downloadHandler;
            this.uploadHandler = uploadHandler;
        }

        /// <summary>Requests sent whose answer has not yet been handed to the frame loop (for hosts that wait on the network).</summary>
        public static int InFlight
        {
            get { return Volatile.Read(ref _inFlight); }
        }

        public string url { get; set; }
        public string method { get; set; }
        public DownloadHandler downloadHandler { get; set; }
        public UploadHandler uploadHandler { get; set; }
        public Result result { get; private set; }
        public string error { get; private set; }

        public static UnityWebRequest Get(string uri)
        {
            return new UnityWebRequest(uri, kHttpVerbGET, new DownloadHandlerBuffer(), null);
        }

        public static UnityWebRequest Post(string uri, WWWForm formData)
        {
            var request = new UnityWebRequest(uri, kHttpVerbPOST, new DownloadHandlerBuffer(), null);
            byte[] body = formData != null ? formData.data : new byte[0];
            if (body.Length > 0)
            {
                request.uploadHandler = new UploadHandlerRaw(body) { contentType = "application/x-www-form-urlencoded" };
            }
            if (formData != null)
            {
                foreach (var header in formData.headers)
                {
                    request.SetRequestHeader(header.Key, header.Value);
                }
            }
            return request;
        }

        /// <summary>
        /// Any name is accepted at any time: an empty name is stored and a header set after
        /// SendWebRequest is not refused, while Unity throws ArgumentException for a null or empty
        /// name and InvalidOperationException once the request is sent; here a null name throws
        /// only from the dictionary.
        /// </summary>
        public void SetRequestHeader(string name, string value)
        {
            _requestHeaders[name] = value;
        }

        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            if (_operation != null)
            {
                throw new InvalidOperationException("UnityWebRequest has already been sent; its method cannot be called again");
            }
            _operation = new UnityWebRequestAsyncOperation();
            result = Result.InProgress;
            Interlocked.Increment(ref _inFlight);
            int generation = Volatile.Read(ref _generation);
            string target = ResolveUrl(url);
            Task.Run(() => Run(target, generation));
            return _operation;
        }

        /// <summary>
        /// Nothing is released, not even the upload and download handlers, which Unity's Dispose
        /// disposes by default.
        /// </summary>
        public void Dispose()
        {
        }

        /// <summary>The URL the request really goes to: a host ending in ".example" is replaced by UNITY_SERVER_BASE.</summary>
        public static string ResolveUrl(string url)
        {
            string serverBase = Environment.GetEnvironmentVariable("UNITY_SERVER_BASE");
            Uri uri;
            if (string.IsNullOrEmpty(serverBase) || !Uri.TryCreate(url, UriKind.Absolute, out uri)
                || !uri.Host.EndsWith(".example", StringComparison.OrdinalIgnoreCase))
            {
                return url;
            }
            return serverBase.TrimEnd('/') + uri.PathAndQuery + uri.Fragment;
        }

        private async Task Run(string target, int generation)
        {
            long code = 0;
            byte[] body = null;
            string failure = null;
            try
            {
                using (var message = BuildMessage(target))
                {
                    HttpClient client = message.RequestUri.IsLoopback ? DirectClient : ProxiedClient;
                    using (HttpResponseMessage response = await client.SendAsync(message))
                    {
                        code = (long)response.StatusCode;
                        body = await response.Content.ReadAsByteArrayAsync();
                    }
                }
                if (downloadHandler != null)
                {
                    downloadHandler.Receive(body);
                }
            }
            catch (UriFormatException)
            {
                failure = "Malformed URL";
            }
            catch (Exception e)
            {
                failure = e is HttpRequestException && e.InnerException is System.Net.Sockets.SocketException
                    && ((System.Net.Sockets.SocketException)e.InnerException).SocketErrorCode == System.Net.Sockets.SocketError.HostNotFound
                    ? "Cannot resolve destination host" : "Cannot connect to destination host";
            }
            finally
            {
                if (generation == Volatile.Read(ref _generation))
                {
                    Engine.Post(() => Finish(code, failure));
                }
                Interlocked.Decrement(ref _inFlight);
            }
        }

        private HttpRequestMessage BuildMessage(string target)
        {
            var message = new HttpRequestMessage(new HttpMethod(string.IsNullOrEmpty(method) ? kHttpVerbGET : method), new Uri(target));
            if (uploadHandler != null && uploadHandler.data != null)
            {
                message.Content = new ByteArrayContent(uploadHandler.data);
                if (!string.IsNullOrEmpty(uploadHandler.contentType))
                {
                    message.Content.Headers.TryAddWithoutValidation("Content-Type", uploadHandler.contentType);
                }
            }
            foreach (var header in _requestHeaders)
            {
                if (message.Headers.TryAddWithoutValidation(header.Key, header.Value))
                {
                    continue;
                }
                if (message.Content == null)
                {
                    message.Content = new ByteArrayContent(new byte[0]);
                }
                message.Content.Headers.Remove(header.Key);
                message.Content.Headers.TryAddWithoutValidation(header.Key, header.Value);
            }
            return message;
        }

        /// <summary>Main thread: sets the outcome and completes the operation.</summary>
        private void Finish(long code, string failure)
        {
            if (failure != null)
            {
                result = Result.ConnectionError;
                error = failure;
            }
            else if (code >= 400)
            {
                result = Result.ProtocolError;
                error = "HTTP/1.1 " + code + " " + ReasonPhrase(code);
            }
            else
            {
                result = Result.Success;
            }
            _operation.Complete();
        }

        private static string ReasonPhrase(long code)
        {
            string name = Enum.GetName(typeof(HttpStatusCode), (int)code);
            return name != null ? System.Text.RegularExpressions.Regex.Replace(name, "(?<=[a-z])(?=[A-Z])", " ") : "Error";
        }
    }

    /// <summary>What SendWebRequest returns; a coroutine can yield it until the request is done.</summary>
    public class UnityWebRequestAsyncOperation : AsyncOperation
    {
        internal UnityWebRequestAsyncOperation()
        {
        }

        /// <summary>Marks the operation done.</summary>
        internal void Complete()
        {
            isDone = true;
        }
    }
}
