/*
 * Reads a port from the console, then starts a WebServer on all interfaces, serving from the
 * parent of the current directory. The server runs until the user types \q or console input ends.
 * Any exception is printed, and the program waits for Enter before the finally block disposes the
 * server.
 */
using System;
using System.IO;
using System.Net;

using z.Web;

namespace PortableWebServer
{
    class Program
    {
        static void Main(string[] args)
        {
            // Starts null so the finally block can skip Dispose when construction fails.
            WebServer ws = null;
            try
            {
                Console.Title = "Portable Web Server";
                Console.WriteLine("Input Port Number, if none default 8080 will use");
                string sp = Console.ReadLine();
                int iport = 8080;
                // Empty input keeps 8080. Non-numeric input, or null at end of input, makes
                // int.Parse throw into the catch.
                if (sp != "")
                    iport = int.Parse(sp);

                ws = new WebServer(new WebServer.ServerArgs()
                {
                    ApplicationPath = Path.GetDirectoryName(Environment.CurrentDirectory),
                    Port = iport,
                    ipaddress = IPAddress.Any,
                    VirtualPath = "/"
                });
                ws.hChange += (o, e) =>
                {
                    if (e.state == WebServer.RunState.Start)
                    {
                        Console.Clear();
                        Console.WriteLine("Web Server Started at Port " + iport + " type \\q to quit");
                    }
                };
                ws.Start();

                var bcontinue = true;
                while (bcontinue)
                {
                    var sprompt = Console.ReadLine();
                    // A null line means console input has closed. Without this check the loop
                    // would spin forever.
                    if (sprompt == "\\q" || sprompt == null)
                        bcontinue = false;
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
                Console.ReadLine();
            }
            finally 
            {
                ws?.Dispose();
            }
        }


    }
}
