// Stand-in for the speed test servers that Servers.xml lists: under any folder, latency.txt answers a
// short text, randomNxN.jpg answers 2*N*N random bytes, a POST to upload.php answers "size=" and
// the length of its body; anything else is 404. One line a request.
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;

namespace SpeedTestServer
{
    public static class Server
    {
        public static void Main(string[] args)
        {
            int port = args.Length > 0 ? int.Parse(args[0]) : 8080;
            Start(port, Console.Out);
            Console.WriteLine("listening on http://localhost:" + port + "/");
            Thread.Sleep(Timeout.Infinite);
        }

        public static HttpListener Start(int port, TextWriter log)
        {
            var listener = new HttpListener();
            listener.Prefixes.Add("http://localhost:" + port + "/");
            listener.Start();
            Task.Run(async () =>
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
                    _ = Task.Run(() => Answer(context, log));
                }
            });
            return listener;
        }

        static void Answer(HttpListenerContext context, TextWriter log)
        {
            HttpListenerRequest request = context.Request;
            string path = request.Url.AbsolutePath;
            string file = path.Substring(path.LastIndexOf('/') + 1);
            Match random = Regex.Match(file, @"^random(\d+)x\1\.jpg$");
            byte[] body;
            if (file == "latency.txt")
                body = Encoding.ASCII.GetBytes("test=test");
            else if (random.Success)
            {
                int n = int.Parse(random.Groups[1].Value);
                body = new byte[2 * n * n];
                Random.Shared.NextBytes(body);
            }
            else if (file == "upload.php" && request.HttpMethod == "POST")
            {
                long size = 0;
                var buffer = new byte[65536];
                int read;
                while ((read = request.InputStream.Read(buffer, 0, buffer.Length)) > 0)
                    size += read;
                body = Encoding.ASCII.GetBytes("size=" + size);
            }
            else
            {
                context.Response.StatusCode = 404;
                body = Encoding.ASCII.GetBytes("not found");
            }
            lock (log)
                log.WriteLine(request.HttpMethod + " " + path + " " + context.Response.StatusCode + " " + body.Length);
            try
            {
                context.Response.ContentLength64 = body.Length;
                context.Response.OutputStream.Write(body, 0, body.Length);
                context.Response.Close();
            }
            catch (Exception)
            {
                // The phone went away mid-answer (a cancelled test).
            }
        }
    }
}
