// Stand-in for the outside servers the game calls: the OpenAI API (chat completions, audio transcriptions) and the
// time API. Loopback only. It understands nothing beyond the game's own prompt kinds (see Replies); anything else is a 400.
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;

namespace StandIn
{
    public class StandInServer
    {
        private HttpListener listener;

        public int Port { get; private set; }
        public string BaseUrl => "http://127.0.0.1:" + Port;

        /// <summary>A port free on 127.0.0.1 right now.</summary>
        public static int FreePort()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return port;
        }

        /// <summary>Starts serving on 127.0.0.1:port (0 = a free port); returns once listening.</summary>
        public void Start(int port = 0)
        {
            Port = port == 0 ? FreePort() : port;
            listener = new HttpListener();
            listener.Prefixes.Add(BaseUrl + "/");
            listener.Start();
            Task.Run(Serve);
        }

        public void Stop()
        {
            listener?.Close();
            listener = null;
        }

        private async Task Serve()
        {
            var current = listener;
            while (current.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = await current.GetContextAsync();
                }
                catch (Exception)
                {
                    return;
                }
                _ = Task.Run(() => Handle(context));
            }
        }

        private static void Handle(HttpListenerContext context)
        {
            var request = context.Request;
            int status = 200;
            string body;
            try
            {
                string path = request.Url.AbsolutePath;
                if (request.HttpMethod == "POST" && path == "/v1/chat/completions")
                {
                    body = Chat(new StreamReader(request.InputStream).ReadToEnd());
                }
                else if (request.HttpMethod == "POST" && path == "/v1/audio/transcriptions")
                {
                    // The uploaded audio is read and thrown away. Any multipart request gets the
                    // same Replies.Transcription text, whereas the real transcription endpoint
                    // transcribes the uploaded file.
                    request.InputStream.CopyTo(Stream.Null);
                    body = (request.ContentType ?? "").StartsWith("multipart/form-data") ? Replies.Transcription() : null;
                }
                else if (request.HttpMethod == "GET" && path == "/api/time/current/zone")
                {
                    body = Replies.Time(request.QueryString["timeZone"]);
                }
                else
                {
                    status = 404;
                    body = Error("no such endpoint: " + request.HttpMethod + " " + path);
                }
                if (body == null)
                {
                    status = 400;
                    body = Error("the stand-in server does not understand this request");
                }
            }
            catch (Exception e)
            {
                status = 400;
                body = Error(e.Message);
            }
            var bytes = Encoding.UTF8.GetBytes(body);
            context.Response.StatusCode = status;
            context.Response.ContentType = "application/json";
            context.Response.ContentLength64 = bytes.Length;
            context.Response.OutputStream.Write(bytes, 0, bytes.Length);
            context.Response.Close();
        }

        /// <summary>The chat completion reply for a request body, or null when the prompt is not one it knows.</summary>
        public static string Chat(string requestJson)
        {
            var request = JObject.Parse(requestJson);
            var prompt = new StringBuilder();
            // Only messages with the system role go into the prompt, and user and assistant
            // messages are skipped. The real chat completions endpoint answers from the whole
            // conversation.
            foreach (var message in request["messages"])
            {
                if ((string)message["role"] == "system")
                {
                    prompt.Append((string)message["content"]);
                }
            }
            string content = Replies.Chat(prompt.ToString());
            return content == null ? null : Replies.Completion((string)request["model"], content);
        }

        private static string Error(string message)
        {
            return new JObject { ["error"] = new JObject { ["message"] = message, ["type"] = "invalid_request_error" } }.ToString();
        }
    }
}
