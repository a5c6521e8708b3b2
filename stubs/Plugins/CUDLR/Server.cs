// Stand-in for CUDLR's Server (CUDLR.Server): the debug console as a small web page on this machine
// only (loopback, at Port). "/" shows the log with a command box, "/console/run?command=..." runs a
// command line (see Console) and shows the page again, "/console/out" gives the log as plain text. While it runs, Enabled is true
// and the engine's log messages go into the console's log.
using System;
using System.Net;
using System.Text;
using System.Threading;
using UnityEngine;

namespace CUDLR
{
    /// <summary>
    /// Puts the debug console on loopback at Port. Awake starts an HttpListener, unless a server is
    /// already running, in which case this one destroys itself. It also starts a background thread
    /// that answers each request, while Update runs the queued commands on the main thread.
    /// OnDestroy of the running instance unhooks the engine log and closes the listener, which ends
    /// the thread's loop.
    /// </summary>
    public class Server : MonoBehaviour
    {
        public static int Port = 55055;
        public static bool EnableOnResume;

        static Server _running;

        HttpListener _listener;

        public static bool Enabled
        {
            get { return _running != null; }
        }

        void Awake()
        {
            if (Enabled)
            {
                Destroy(this);
                return;
            }
            try
            {
                _listener = new HttpListener();
                _listener.Prefixes.Add("http://127.0.0.1:" + Port + "/");
                _listener.Prefixes.Add("http://localhost:" + Port + "/");
                _listener.Start();
            }
            catch (Exception e)
            {
                UnityEngine.Debug.LogWarning("CUDLR: can't listen on port " + Port + ": " + e.Message);
                _listener = null;
                Destroy(this);
                return;
            }
            _running = this;
            Application.logMessageReceived += OnLogMessage;
            var thread = new Thread(Listen) { IsBackground = true, Name = "CUDLR" };
            thread.Start(_listener);
        }

        void Update()
        {
            Console.Update();
        }

        void OnDestroy()
        {
            if (!ReferenceEquals(_running, this))
                return;
            _running = null;
            Application.logMessageReceived -= OnLogMessage;
            _listener.Close();
        }

        static void OnLogMessage(string condition, string stackTrace, LogType type)
        {
            Console.Log(type == LogType.Log ? condition : type + ": " + condition);
        }

        static void Listen(object listener)
        {
            var http = (HttpListener)listener;
            while (http.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = http.GetContext();
                }
                catch (Exception)
                {
                    return;
                }
                try
                {
                    Answer(context);
                }
                catch (Exception e)
                {
                    Console.Log("CUDLR: request failed: " + e.Message);
                }
                finally
                {
                    context.Response.Close();
                }
            }
        }

        static void Answer(HttpListenerContext context)
        {
            string path = context.Request.Url.AbsolutePath;
            string text;
            string type = "text/plain";
            if (path == "/console/run")
            {
                Console.Run(context.Request.QueryString["command"]);
                // Gives the main thread a moment to run it, so the page shows its output.
                SpinWait.SpinUntil(() => !Console.HasQueued, 2000);
                path = "/";
            }
            if (path == "/console/out")
            {
                text = Console.Output;
            }
            else if (path == "/")
            {
                type = "text/html";
                text = "<html><body><pre>" + WebUtility.HtmlEncode(Console.Output) + "</pre>"
                    + "<form action=\"/console/run\"><input name=\"command\" autofocus> <input type=\"submit\" value=\"Run\"></form></body></html>";
            }
            else
            {
                context.Response.StatusCode = 404;
                text = "Not found";
            }
            byte[] body = Encoding.UTF8.GetBytes(text);
            context.Response.ContentType = type + "; charset=utf-8";
            context.Response.ContentLength64 = body.Length;
            context.Response.OutputStream.Write(body, 0, body.Length);
        }
    }
}
