// Stand-in for UnityEngine (Unity engine): scenes (a scene is only a name), AsyncOperation, and WWW over real HTTP.
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using UnityEngine.Events;

namespace UnityEngine
{
    /// <summary>Stand-in only: something a coroutine can yield and wait for (WWW, AsyncOperation) without reflection.</summary>
    public interface IStandInAwaitable
    {
        bool IsComplete { get; }
    }

    public class YieldInstruction
    {
    }

    public class AsyncOperation : YieldInstruction, IStandInAwaitable
    {
        public bool isDone { get; private set; }
        bool IStandInAwaitable.IsComplete => isDone;

        internal static AsyncOperation Done()
        {
            var op = new AsyncOperation();
            op.Finish();
            return op;
        }

        internal void Finish()
        {
            isDone = true;
        }
    }

    /// <summary>Real HTTP (HttpClient): GET, or a form POST with a WWWForm; started in the constructor.</summary>
    public class WWW : IDisposable, IStandInAwaitable
    {
        static readonly HttpClient client = new HttpClient();
        readonly CancellationTokenSource cancel = new CancellationTokenSource();
        readonly Task task;
        byte[] data = Array.Empty<byte>();
        string failure;

        public WWW(string url) : this(url, (HttpContent)null) { }
        public WWW(string url, WWWForm form) : this(url, form.Content()) { }

        WWW(string url, HttpContent content)
        {
            this.url = url;
            task = Run(content);
        }

        async Task Run(HttpContent content)
        {
            try
            {
                using var response = content == null ? await client.GetAsync(url, cancel.Token) : await client.PostAsync(url, content, cancel.Token);
                data = await response.Content.ReadAsByteArrayAsync();
                if (!response.IsSuccessStatusCode) failure = (int)response.StatusCode + " " + response.ReasonPhrase;
            }
            catch (Exception e)
            {
                failure = e.Message;
            }
        }

        public string url { get; }
        public bool isDone => task.IsCompleted;
        bool IStandInAwaitable.IsComplete => isDone;

        /// <summary>null on success (and while running); the failure's text, or "&lt;status code&gt; &lt;reason&gt;".</summary>
        public string error => isDone ? failure : null;

        public byte[] bytes => isDone ? data : Array.Empty<byte>();
        public string text => Encoding.UTF8.GetString(bytes);

        public void Dispose()
        {
            if (!isDone) cancel.Cancel();
        }
    }

    public class WWWForm
    {
        readonly List<KeyValuePair<string, string>> fields = new List<KeyValuePair<string, string>>();
        public void AddField(string fieldName, string value) => fields.Add(new KeyValuePair<string, string>(fieldName, value ?? ""));
        internal HttpContent Content() => new FormUrlEncodedContent(fields);
    }
}

namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        internal Scene(string name)
        {
            this.name = name;
        }

        public string name { get; }
    }

    public enum LoadSceneMode { Single, Additive }

    /// <summary>Loading destroys every root object not kept by DontDestroyOnLoad, makes the name active and raises
    /// sceneLoaded: LoadScene at the end of the current step (the next one if called outside a step), LoadSceneAsync
    /// at the end of the next step.</summary>
    public static class SceneManager
    {
        static readonly List<(string name, int due, AsyncOperation op)> pending = new List<(string, int, AsyncOperation)>();
        static string active = "";

        public static event UnityAction<Scene, LoadSceneMode> sceneLoaded;

        public static Scene GetActiveScene() => new Scene(active);
        public static void LoadScene(string sceneName) => pending.Add((sceneName, Time.frameCount + (EngineLoop.inStep ? 0 : 1), null));

        /// <summary>A build index loads the scene named by the number.</summary>
        public static void LoadScene(int sceneBuildIndex) => LoadScene(sceneBuildIndex.ToString());
        public static AsyncOperation LoadSceneAsync(int sceneBuildIndex) => LoadSceneAsync(sceneBuildIndex.ToString());

        public static AsyncOperation LoadSceneAsync(string sceneName)
        {
            var op = new AsyncOperation();
            pending.Add((sceneName, Time.frameCount + 1, op));
            return op;
        }

        internal static void Process()
        {
            foreach (var p in pending.ToArray())
            {
                if (p.due > Time.frameCount) continue;
                pending.Remove(p);
                foreach (var g in EngineLoop.objects.ToArray())
                    if (g.transform.parent is null && !g.keep) EngineLoop.DestroyNow(g, true);
                active = p.name;
                sceneLoaded?.Invoke(GetActiveScene(), LoadSceneMode.Single);
                p.op?.Finish();
            }
        }

        internal static void ResetState()
        {
            pending.Clear();
            active = "";
        }
    }
}
