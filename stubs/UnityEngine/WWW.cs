// Stand-in for Unity's UnityEngine.WWW: an HTTP request started when it is made and finished on a
// background task; a coroutine that yields it waits until it is done. Only loopback hosts are
// reached (the game's server stand-in); any other host answers an error without a request. Frames
// run faster than real time, so a frame that asks whether a request is done first gives it up to
// AnswerWait to finish, as a loopback server's answer arrives within a frame.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine
{
    public class WWW : CustomYieldInstruction, IDisposable
    {
        static readonly HttpClient _client = new HttpClient();
        static readonly TimeSpan AnswerWait = TimeSpan.FromSeconds(5);

        readonly string _url;
        readonly CancellationTokenSource _cancel = new CancellationTokenSource();
        Task _sending;
        volatile bool _isDone;
        volatile float _progress;
        string _error;
        byte[] _bytes = new byte[0];
        Dictionary<string, string> _responseHeaders = new Dictionary<string, string>();

        public WWW(string url) : this(url, null, null) { }

        public WWW(string url, byte[] postData) : this(url, postData, null) { }

        public WWW(string url, WWWForm form) : this(url, form.data, form.headers) { }

        // With post data the request is a POST (form-encoded unless the headers say otherwise),
        // without it a GET.
        public WWW(string url, byte[] postData, Dictionary<string, string> headers)
        {
            _url = url;
            Uri uri;
            if (!Uri.TryCreate(url, UriKind.Absolute, out uri) || (uri.Scheme != "http" && uri.Scheme != "https"))
            {
                Finish("Invalid URL: " + url);
                return;
            }
            if (!uri.IsLoopback)
            {
                Finish("Cannot connect to destination host " + uri.Host + ": only loopback is reachable");
                return;
            }
            HttpRequestMessage request = new HttpRequestMessage(postData != null ? HttpMethod.Post : HttpMethod.Get, uri);
            if (postData != null)
            {
                request.Content = new ByteArrayContent(postData);
                request.Content.Headers.ContentType = new MediaTypeHeaderValue("application/x-www-form-urlencoded");
            }
            if (headers != null)
            {
                foreach (KeyValuePair<string, string> h in headers)
                {
                    if (request.Content != null && h.Key.Equals("Content-Type", StringComparison.OrdinalIgnoreCase))
                    {
                        request.Content.Headers.ContentType = MediaTypeHeaderValue.Parse(h.Value);
                    }
                    else if (!request.Headers.TryAddWithoutValidation(h.Key, h.Value) && request.Content != null)
                    {
                        request.Content.Headers.TryAddWithoutValidation(h.Key, h.Value);
                    }
                }
            }
            _sending = Task.Run(() => Send(request));
        }

        async Task Send(HttpRequestMessage request)
        {
            try
            {
                using (HttpResponseMessage response = await _client.SendAsync(request, HttpCompletionOption.ResponseHeadersRead, _cancel.Token))
                {
                    Dictionary<string, string> headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                    headers["STATUS"] = "HTTP/" + response.Version + " " + (int)response.StatusCode + " " + response.ReasonPhrase;
                    foreach (KeyValuePair<string, IEnumerable<string>> h in response.Headers) headers[h.Key.ToUpperInvariant()] = string.Join(", ", h.Value);
                    foreach (KeyValuePair<string, IEnumerable<string>> h in response.Content.Headers) headers[h.Key.ToUpperInvariant()] = string.Join(", ", h.Value);

                    long? length = response.Content.Headers.ContentLength;
                    MemoryStream body = new MemoryStream();
                    using (Stream stream = await response.Content.ReadAsStreamAsync(_cancel.Token))
                    {
                        byte[] buffer = new byte[16384];
                        int read;
                        while ((read = await stream.ReadAsync(buffer, 0, buffer.Length, _cancel.Token)) > 0)
                        {
                            body.Write(buffer, 0, read);
                            if (length > 0) _progress = Math.Min(1f, (float)body.Length / length.Value);
                        }
                    }
                    _bytes = body.ToArray();
                    _responseHeaders = headers;
                    Finish(response.IsSuccessStatusCode ? null : (int)response.StatusCode + " " + response.ReasonPhrase);
                }
            }
            catch (Exception e)
            {
                Finish(e is OperationCanceledException ? "Request aborted" : e.Message);
            }
        }

        void Finish(string error)
        {
            _error = error;
            _progress = 1f;
            _isDone = true;
        }

        public string url { get { return _url; } }
        public bool isDone { get { return Answered(); } }
        public float progress { get { return _progress; } }

        // Null on success, else what went wrong (an HTTP status above 399 included).
        public string error { get { return _isDone ? _error : null; } }
        public byte[] bytes { get { return _isDone ? _bytes : new byte[0]; } }
        public string text { get { return _isDone ? Encoding.UTF8.GetString(_bytes) : ""; } }
        public Dictionary<string, string> responseHeaders { get { return _isDone ? _responseHeaders : new Dictionary<string, string>(); } }

        public override bool keepWaiting { get { return !Answered(); } }

        bool Answered()
        {
            // Unlike Unity, where isDone and keepWaiting only read the request's state and return
            // at once, this blocks the calling thread until the background send finishes or
            // AnswerWait runs out. After a timeout it still gives false, and the next call waits
            // again.
            if (!_isDone && _sending != null) _sending.Wait(AnswerWait);
            return _isDone;
        }

        public void Dispose()
        {
            _cancel.Cancel();
        }
    }
}
