// Stands in for UnityEngine.WWW and WWWForm: a local path or file:// URL is read from disk, http(s):// goes
// through HttpClient, asynchronously; isDone turns true when finished.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Threading.Tasks;

namespace UnityEngine
{
    internal static class Fetch
    {
        static readonly HttpClient s_Http = new HttpClient();
        static readonly System.Diagnostics.Stopwatch s_Clock = System.Diagnostics.Stopwatch.StartNew();
        static readonly System.Collections.Concurrent.ConcurrentDictionary<Task, double> s_InFlight = new System.Collections.Concurrent.ConcurrentDictionary<Task, double>();

        // Starts a request; done runs on a pool thread with the result.
        internal static void Start(string url, Action<Result> done)
        {
            Task t = Get(url).ContinueWith(r => done(r.Result), TaskScheduler.Default);
            s_InFlight[t] = s_Clock.Elapsed.TotalSeconds;
            t.ContinueWith(x => s_InFlight.TryRemove(x, out _), TaskScheduler.Default);
        }

        // Each frame first waits for the requests in flight, so a request made in one frame is answered by the next
        // and a run repeats; a request that takes longer than the limit (real seconds from its start) no longer holds
        // the frames back.
        internal static void WaitForRequests(float seconds)
        {
            if (seconds <= 0f || s_InFlight.IsEmpty) return;
            foreach (var pair in s_InFlight.ToArray())
            {
                double left = pair.Value + seconds - s_Clock.Elapsed.TotalSeconds;
                if (left <= 0) continue;
                try { pair.Key.Wait(TimeSpan.FromSeconds(left)); }
                catch (AggregateException) { }
            }
        }

        internal sealed class Result
        {
            internal byte[] Bytes;
            internal string Error;
            internal long Code;
        }

        internal static async Task<Result> Get(string url)
        {
            var r = new Result();
            try
            {
                if (url.StartsWith("http://", StringComparison.OrdinalIgnoreCase) || url.StartsWith("https://", StringComparison.OrdinalIgnoreCase))
                {
                    // The device here reaches only this machine: an address elsewhere is not looked up, as when offline.
                    if (!new Uri(url).IsLoopback)
                    {
                        r.Error = "Cannot resolve destination host";
                        r.Bytes = Array.Empty<byte>();
                        return r;
                    }
                    using HttpResponseMessage resp = await s_Http.GetAsync(url).ConfigureAwait(false);
                    r.Code = (long)resp.StatusCode;
                    r.Bytes = await resp.Content.ReadAsByteArrayAsync().ConfigureAwait(false);
                    if (!resp.IsSuccessStatusCode) r.Error = (int)resp.StatusCode + " " + resp.ReasonPhrase;
                }
                else
                {
                    string path = url;
                    if (url.StartsWith("file:", StringComparison.OrdinalIgnoreCase)) path = new Uri(url).LocalPath;
                    if (!File.Exists(path))
                    {
                        r.Error = "Couldn't open file " + path;
                        r.Bytes = Array.Empty<byte>();
                    }
                    else
                    {
                        r.Bytes = await File.ReadAllBytesAsync(path).ConfigureAwait(false);
                        r.Code = 200;
                    }
                }
            }
            catch (Exception e) when (e is HttpRequestException || e is IOException || e is UriFormatException
                                      || e is TaskCanceledException || e is InvalidOperationException || e is UnauthorizedAccessException)
            {
                r.Error = e.Message;
                r.Bytes ??= Array.Empty<byte>();
            }
            return r;
        }
    }

    [Obsolete("Use UnityWebRequest")]
    public class WWW : CustomYieldInstruction, IDisposable
    {
        volatile Fetch.Result m_Result;
        Texture2D m_Texture;

        public WWW(string url)
        {
            Fetch.Start(url, r => System.Threading.Interlocked.CompareExchange(ref m_Result, r, null));
        }

        // Aborts a request still in flight (its answer is dropped, a coroutine waiting on it goes on with an error).
        public void Dispose()
        {
            System.Threading.Interlocked.CompareExchange(ref m_Result, new Fetch.Result { Error = "Request aborted", Bytes = Array.Empty<byte>() }, null);
        }

        public bool isDone => m_Result != null;

        public float progress => isDone ? 1f : 0f;

        public override bool keepWaiting => !isDone;

        public string error => m_Result?.Error;

        public byte[] bytes => m_Result?.Bytes ?? Array.Empty<byte>();

        public Texture2D texture
        {
            get
            {
                if (m_Texture == null)
                {
                    m_Texture = new Texture2D(2, 2);
                    if (isDone && m_Result.Error == null) m_Texture.LoadImage(m_Result.Bytes);
                }
                return m_Texture;
            }
        }
    }

    public class WWWForm
    {
        readonly List<(string name, byte[] data, string fileName)> m_Fields = new List<(string, byte[], string)>();

        public void AddBinaryData(string fieldName, byte[] contents, string fileName)
            => m_Fields.Add((fieldName, contents ?? Array.Empty<byte>(), fileName ?? "file.dat"));
    }
}
