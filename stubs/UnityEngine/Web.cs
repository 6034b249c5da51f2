// Stand-in for the Unity engine (WWW, WWWForm): see README.md. Real HTTP through HttpClient;
// responseHeaders holds the reply's headers with upper-case names, and "STATUS" the status line.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace UnityEngine
{
    public sealed class WWWForm
    {
        readonly List<KeyValuePair<string, string>> fields = new List<KeyValuePair<string, string>>();

        public void AddField(string fieldName, string value) { fields.Add(new KeyValuePair<string, string>(fieldName, value ?? "")); }
        public void AddField(string fieldName, int i) { AddField(fieldName, i.ToString()); }

        public Dictionary<string, string> headers
        {
            get { return new Dictionary<string, string> { { "Content-Type", "application/x-www-form-urlencoded" } }; }
        }

        public byte[] data
        {
            get { return Encoding.UTF8.GetBytes(string.Join("&", fields.Select(f => Uri.EscapeDataString(f.Key) + "=" + Uri.EscapeDataString(f.Value)))); }
        }
    }

    public sealed class WWW : IDisposable
    {
        static readonly HttpClient client = new HttpClient { Timeout = TimeSpan.FromSeconds(30) };
        readonly Task task;
        volatile bool done;
        string errorValue;
        byte[] body = new byte[0];
        Dictionary<string, string> headersValue = new Dictionary<string, string>();

        public WWW(string url) : this(url, (byte[])null, null) { }
        public WWW(string url, WWWForm form) : this(url, form.data, form.headers) { }
        public WWW(string url, byte[] postData) : this(url, postData, new Dictionary<string, string>()) { }
        public WWW(string url, byte[] postData, Dictionary<string, string> headers)
        {
            this.url = url;
            HttpRequestMessage request = new HttpRequestMessage(postData == null ? HttpMethod.Get : HttpMethod.Post, url);
            if (postData != null)
            {
                request.Content = new ByteArrayContent(postData);
                foreach (KeyValuePair<string, string> h in headers ?? new Dictionary<string, string>())
                    if (!request.Headers.TryAddWithoutValidation(h.Key, h.Value)) request.Content.Headers.TryAddWithoutValidation(h.Key, h.Value);
            }
            task = Run(request);
        }

        async Task Run(HttpRequestMessage request)
        {
            try
            {
                using (HttpResponseMessage response = await client.SendAsync(request).ConfigureAwait(false))
                {
                    body = await response.Content.ReadAsByteArrayAsync().ConfigureAwait(false);
                    Dictionary<string, string> h = new Dictionary<string, string>();
                    foreach (var pair in response.Headers.Concat(response.Content.Headers))
                        h[pair.Key.ToUpperInvariant()] = string.Join(", ", pair.Value);
                    int code = (int)response.StatusCode;
                    h["STATUS"] = "HTTP/" + response.Version + " " + code + " " + response.ReasonPhrase;
                    headersValue = h;
                    if (code >= 400) errorValue = code + " " + response.ReasonPhrase;
                }
            }
            catch (Exception e)
            {
                errorValue = e.InnerException?.Message ?? e.Message;
            }
            finally
            {
                done = true;
            }
        }

        public string url { get; }
        public bool isDone { get { return done; } }
        /// <summary>
        /// Only 0 or 1 here, while Unity reports progress as the download advances.
        /// </summary>
        public float progress { get { return done ? 1f : 0f; } }
        public string error { get { return done ? errorValue : null; } }
        public byte[] bytes { get { return done ? body : new byte[0]; } }
        public string text { get { return done ? Encoding.UTF8.GetString(body) : ""; } }
        public Dictionary<string, string> responseHeaders { get { return done ? headersValue : new Dictionary<string, string>(); } }

        /// <summary>
        /// Empty, so a request still running goes on to its end, while Unity's Dispose aborts it.
        /// </summary>
        public void Dispose() { }
    }
}
