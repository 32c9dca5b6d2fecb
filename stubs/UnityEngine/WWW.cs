// Stand-in for the Unity engine's WWW: real HTTP through HttpClient; the Facebook hosts are mapped
// to the Facebook stand-in by a setting. Not the engine itself.
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace UnityEngine
{
    public class WWW
    {
        internal static readonly HttpClient http = new HttpClient { Timeout = TimeSpan.FromSeconds(15) };
        /// <summary>Host name to the base address that answers for it (the Facebook hosts to the stand-in).</summary>
        public static readonly Dictionary<string, string> HostMap = new Dictionary<string, string>();

        static int inFlight;
        /// <summary>Requests not answered yet (the host may hold its clock while they run).</summary>
        public static int InFlight { get { return inFlight; } }

        readonly Task task;
        byte[] data = new byte[0];
        string failure;
        Texture2D picture;
        public readonly string url;

        public WWW(string url) : this(url, null) { }

        public WWW(string url, WWWForm form)
        {
            this.url = url;
            System.Threading.Interlocked.Increment(ref inFlight);
            task = Fetch(Map(url), form);
        }

        internal static string Map(string url)
        {
            Uri uri = new Uri(url);
            return HostMap.TryGetValue(uri.Host, out string target) ? target.TrimEnd('/') + uri.PathAndQuery : uri.AbsoluteUri;
        }

        async Task Fetch(string target, WWWForm form)
        {
            try
            {
                HttpResponseMessage response = form == null ? await http.GetAsync(target) : await http.PostAsync(target, new FormUrlEncodedContent(form.fields));
                data = await response.Content.ReadAsByteArrayAsync();
                if (!response.IsSuccessStatusCode) failure = (int)response.StatusCode + " " + response.ReasonPhrase;
            }
            catch (Exception e)
            {
                failure = e is TaskCanceledException ? "Request timeout" : e.InnerException?.Message ?? e.Message;
            }
            finally
            {
                System.Threading.Interlocked.Decrement(ref inFlight);
            }
        }

        public bool isDone { get { return task.IsCompleted; } }
        public string error { get { return isDone ? failure : null; } }
        public string text { get { return isDone ? Encoding.UTF8.GetString(data) : string.Empty; } }

        /// <summary>A texture with the width and height of the PNG received, or null when it is no PNG.</summary>
        public Texture2D texture
        {
            get
            {
                byte[] d = isDone ? data : new byte[0];
                if (picture == null && d.Length >= 24 && d[1] == 'P' && d[2] == 'N' && d[3] == 'G')
                    picture = new Texture2D(d[16] << 24 | d[17] << 16 | d[18] << 8 | d[19], d[20] << 24 | d[21] << 16 | d[22] << 8 | d[23]) { name = url };
                return picture;
            }
        }
    }

    public class WWWForm
    {
        internal readonly List<KeyValuePair<string, string>> fields = new List<KeyValuePair<string, string>>();
        public void AddField(string fieldName, string value) { fields.Add(new KeyValuePair<string, string>(fieldName, value)); }
    }
}
