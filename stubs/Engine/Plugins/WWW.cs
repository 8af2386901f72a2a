// Stand-in for UnityEngine.WWW and WWWForm: real HTTP through HttpClient; the setting GAME_SERVER redirects every URL's scheme and host.
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;

namespace UnityEngine
{
    public class WWWForm
    {
        internal readonly List<(string name, byte[] data, string fileName, string mime)> fields = new List<(string, byte[], string, string)>();

        public void AddField(string fieldName, string value) { fields.Add((fieldName, Encoding.UTF8.GetBytes(value ?? ""), null, null)); }
        public void AddField(string fieldName, int i) { AddField(fieldName, i.ToString()); }
        public void AddBinaryData(string fieldName, byte[] contents, string fileName = null, string mimeType = null)
        {
            fields.Add((fieldName, contents ?? new byte[0], fileName ?? fieldName + ".dat", mimeType ?? "application/octet-stream"));
        }

        /// <summary>
        /// Always builds a multipart/form-data body, even when only text fields were added; Unity's
        /// WWWForm sends text-only forms as application/x-www-form-urlencoded and uses multipart
        /// only once binary data is added.
        /// </summary>
        internal HttpContent Content()
        {
            string boundary = "UnityFormBoundary" + Guid.NewGuid().ToString("N");
            var c = new MultipartFormDataContent(boundary);
            c.Headers.ContentType = MediaTypeHeaderValue.Parse("multipart/form-data; boundary=" + boundary);
            foreach (var f in fields)
            {
                var part = new ByteArrayContent(f.data);
                part.Headers.ContentType = MediaTypeHeaderValue.Parse(f.mime ?? "text/plain; charset=utf-8");
                part.Headers.ContentDisposition = new ContentDispositionHeaderValue("form-data") { Name = "\"" + f.name + "\"" };
                if (f.fileName != null) part.Headers.ContentDisposition.FileName = "\"" + f.fileName + "\"";
                c.Add(part);
            }
            return c;
        }
    }

    public class WWW : CustomYieldInstruction
    {
        static readonly HttpClient client = new HttpClient { Timeout = TimeSpan.FromSeconds(30) };
        volatile bool done;
        byte[] data = new byte[0];
        string err, body;

        public string url { get; private set; }
        public bool isDone { get { return done; } }
        /// <summary>
        /// Progress jumps from 0 to 1 when the request finishes; Unity's WWW reports values in
        /// between while downloading.
        /// </summary>
        public float progress { get { return done ? 1f : 0f; } }
        public string error { get { return done ? err : null; } }
        public byte[] bytes { get { return done ? data : new byte[0]; } }
        public string text { get { if (!done) return ""; return body ?? (body = Encoding.UTF8.GetString(data)); } }
        public override bool keepWaiting { get { return !done; } }

        public WWW(string url) : this(url, (WWWForm)null) { }

        public WWW(string url, WWWForm form)
        {
            this.url = url;
            Task.Run(() => Send(Redirect(url), form));
        }

        static string Redirect(string _url)
        {
            string server = Environment.GetEnvironmentVariable("GAME_SERVER");
            if (string.IsNullOrEmpty(server)) return _url;
            Uri u;
            return Uri.TryCreate(_url, UriKind.Absolute, out u) ? server.TrimEnd('/') + u.PathAndQuery : _url;
        }

        async Task Send(string _url, WWWForm _form)
        {
            try
            {
                using (var r = _form == null ? await client.GetAsync(_url) : await client.PostAsync(_url, _form.Content()))
                {
                    data = await r.Content.ReadAsByteArrayAsync();
                    if ((int)r.StatusCode >= 400) err = (int)r.StatusCode + " " + r.ReasonPhrase;
                }
            }
            catch (Exception e)
            {
                var s = e.InnerException as SocketException ?? e as SocketException;
                if (s != null && (s.SocketErrorCode == SocketError.HostNotFound || s.SocketErrorCode == SocketError.TryAgain || s.SocketErrorCode == SocketError.NoData))
                    err = "Cannot resolve destination host";
                else if (e is HttpRequestException || s != null) err = "Cannot connect to destination host";
                else if (e is TaskCanceledException) err = "Request timeout";
                else err = e.Message;
            }
            done = true;
        }
    }
}
