/*
 * Runs a small HTTP file server on an HttpListener. Start registers one prefix built from the
 * address, port and VirtualPath, starts listening, and moves the accept loop onto a background
 * task. That loop serves one request at a time, mapping the URL path below VirtualPath onto files
 * under ApplicationPath. Dispose closes the listener, which ends the loop.
 */
using System;
using System.IO;
using System.Net;
using System.Threading.Tasks;

namespace z.Web
{
    // Serves the files below ApplicationPath at VirtualPath over HTTP.
    public class WebServer : IDisposable
    {
        public class ServerArgs
        {
            public string ApplicationPath;
            public int Port;
            public IPAddress ipaddress;
            public string VirtualPath;
        }

        public enum RunState
        {
            Start
        }

        public class ChangeArgs : EventArgs
        {
            public RunState state;
        }

        public event EventHandler<ChangeArgs> hChange;

        readonly ServerArgs args;
        readonly HttpListener listener = new HttpListener();

        public WebServer(ServerArgs args)
        {
            this.args = args;
        }

        public void Start()
        {
            string host = args.ipaddress.Equals(IPAddress.Any) ? "+" : args.ipaddress.ToString();
            listener.Prefixes.Add("http://" + host + ":" + args.Port + args.VirtualPath);
            listener.Start();
            Task.Run(Listen);
            // Raised only after the listener has started, on the caller's thread.
            hChange?.Invoke(this, new ChangeArgs() { state = RunState.Start });
        }

        void Listen()
        {
            // GetContext throws once Dispose has closed the listener, which ends the loop.
            while (listener.IsListening)
            {
                try
                {
                    // Requests are handled inline, so a slow response delays the next GetContext.
                    Serve(listener.GetContext());
                }
                catch (Exception)
                {
                }
            }
        }

        void Serve(HttpListenerContext context)
        {
            var response = context.Response;
            string path = Uri.UnescapeDataString(context.Request.Url.AbsolutePath);
            // Strips the VirtualPath prefix: "/app/css/site.css" under "/app/" leaves
            // "css/site.css".
            string file = Path.Combine(args.ApplicationPath, path.Substring(args.VirtualPath.Length));
            if (Directory.Exists(file))
                file = Path.Combine(file, "index.html");
            var body = new byte[0];
            if (File.Exists(file))
            {
                body = File.ReadAllBytes(file);
                // Any other extension leaves ContentType null.
                response.ContentType = Path.GetExtension(file) switch
                {
                    ".html" => "text/html",
                    ".css" => "text/css",
                    ".js" => "text/javascript",
                    _ => null
                };
            }
            else
                response.StatusCode = 404;
            // Missing files reach here with an empty body and status 404; false returns without
            // waiting for the flush.
            response.Close(body, false);
        }

        public void Dispose()
        {
            listener.Close();
        }
    }
}
