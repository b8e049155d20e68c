// Stand-in for UnityEngine.WWW: a real HTTP GET (or POST when there is a body) with HttpClient. The
// coroutine that yields it resumes on the next frame with the answer, waiting for it up to 10 s of
// real time, so replies arrive in step with game time. Also Resources, which has no art to load.
// Not Unity's code.
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;

namespace UnityEngine
{
    public class WWW : CustomYieldInstruction
    {
        static readonly HttpClient Client = new HttpClient { Timeout = TimeSpan.FromSeconds(10) };

        readonly Task _task;

        public string error { get; private set; }
        public string text { get; private set; }
        public Dictionary<string, string> responseHeaders { get; } = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        public bool isDone { get { return _task.IsCompleted; } }
        public override bool keepWaiting { get { return !_task.Wait(TimeSpan.FromSeconds(10)); } }

        public WWW(string url, byte[] postData = null, Dictionary<string, string> headers = null)
        {
            _task = Send(url, postData, headers);
        }

        async Task Send(string url, byte[] postData, Dictionary<string, string> headers)
        {
            try
            {
                HttpRequestMessage request = new HttpRequestMessage(postData == null ? HttpMethod.Get : HttpMethod.Post, url);
                if (postData != null) request.Content = new ByteArrayContent(postData);
                foreach (KeyValuePair<string, string> h in headers ?? new Dictionary<string, string>())
                {
                    if (!request.Headers.TryAddWithoutValidation(h.Key, h.Value) && request.Content != null)
                    {
                        request.Content.Headers.TryAddWithoutValidation(h.Key, h.Value);
                    }
                }
                using (HttpResponseMessage response = await Client.SendAsync(request).ConfigureAwait(false))
                {
                    foreach (KeyValuePair<string, IEnumerable<string>> h in response.Headers) responseHeaders[h.Key] = string.Join(",", h.Value);
                    text = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                    if (!response.IsSuccessStatusCode) error = (int)response.StatusCode + " " + response.ReasonPhrase;
                }
            }
            catch (Exception e)
            {
                error = e.Message;
            }
        }
    }

    public static class Resources
    {
        /// <summary>There is no art here: every asset loads as a blank one of its type, named by its path.</summary>
        public static Object Load(string path, System.Type type)
        {
            Object o = (Object)System.Activator.CreateInstance(type, true);
            o.name = path;
            return o;
        }

        /// <summary>Where the game's own resource files (maps) are: beside the program.</summary>
        public static string Folder = System.IO.Path.Combine(System.AppContext.BaseDirectory, "Resources");

        /// <summary>A text resource: the file of that name (any extension) under Folder, or null.</summary>
        public static Object Load(string path)
        {
            string dir = System.IO.Path.Combine(Folder, System.IO.Path.GetDirectoryName(path) ?? "");
            string[] found = System.IO.Directory.Exists(dir) ? System.IO.Directory.GetFiles(dir, System.IO.Path.GetFileName(path) + ".*") : new string[0];
            if (found.Length == 0) return null;
            return new TextAsset { name = path, text = System.IO.File.ReadAllText(found[0]) };
        }

        public static AsyncOperation UnloadUnusedAssets() { return new AsyncOperation { progress = 1f, isDone = true }; }
    }
}
