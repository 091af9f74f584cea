// Stand-in for the cloud key-value web script (a web app) that Common.KeyValueOnlineStorage.KeyValueService posts to.
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Web;

namespace KeyValueServer
{
    /// <summary>Answers form posts as KeyValueService sends them: a "set" or "get" field, "key" and "value". A set
    /// stores the value and answers "OK"; a get answers the stored text, empty when none. Data is kept in memory.</summary>
    public sealed class KeyValueListener : IDisposable
    {
        private readonly HttpListener listener = new HttpListener();

        public ConcurrentDictionary<string, string> Values { get; } = new ConcurrentDictionary<string, string>();

        /// <summary>Listens on the address, e.g. "http://127.0.0.1:5080/".</summary>
        public KeyValueListener(string url)
        {
            listener.Prefixes.Add(url);
            listener.Start();
            Task.Run(Serve);
        }

        private async Task Serve()
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = await listener.GetContextAsync();
                }
                catch (Exception) when (!listener.IsListening)
                {
                    return;
                }
                Answer(context);
            }
        }

        private void Answer(HttpListenerContext context)
        {
            string body;
            using (var reader = new StreamReader(context.Request.InputStream, Encoding.UTF8))
            {
                body = reader.ReadToEnd();
            }
            var form = HttpUtility.ParseQueryString(body);
            var key = form["key"] ?? "";
            var method = form["set"] != null ? "set" : form["get"] != null ? "get" : null;
            string answer;
            if (method == "set")
            {
                Values[key] = form["value"] ?? "";
                answer = "OK";
            }
            else if (method == "get")
            {
                answer = Values.TryGetValue(key, out var value) ? value : "";
            }
            else
            {
                context.Response.StatusCode = 400;
                answer = "A \"set\" or \"get\" field is required";
            }
            Console.WriteLine("KeyValueServer: " + (method ?? "bad request") + " " + key);
            var bytes = Encoding.UTF8.GetBytes(answer);
            context.Response.ContentType = "text/plain; charset=utf-8";
            context.Response.OutputStream.Write(bytes, 0, bytes.Length);
            context.Response.Close();
        }

        public void Dispose() => listener.Close();
    }

    public static class Program
    {
        public static void Main(string[] args)
        {
            var url = args.Length > 0 ? args[0] : "http://127.0.0.1:5080/";
            using var server = new KeyValueListener(url);
            Console.WriteLine("KeyValueServer listening on " + url + " (Ctrl+C ends it)");
            var stop = new ManualResetEventSlim();
            Console.CancelKeyPress += (sender, e) =>
            {
                e.Cancel = true;
                stop.Set();
            };
            stop.Wait();
        }
    }
}
