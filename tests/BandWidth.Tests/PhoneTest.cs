using System;
using System.Collections.Generic;
using System.IO;
using System.IO.IsolatedStorage;
using System.Net;
using System.Text;
using System.Threading;
using Emulator;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace BandWidth.Tests
{
    // Each test starts with a new phone: no stored settings or history, no PHONE_* settings.
    public abstract class PhoneTest : IDisposable
    {
        protected readonly StringWriter Output = new StringWriter();
        protected readonly List<string> Questions = new List<string>();
        readonly Queue<bool> answers = new Queue<bool>();

        protected PhoneTest()
        {
            Dispose();
            IsolatedStorageSettings.ApplicationSettings.Clear();
            HistoryList.ClearHistory();
        }

        // Starts the app as the emulator does; answers are the replies to its questions, in order.
        protected Phone Start(params bool[] replies)
        {
            Answer(replies);
            var phone = new Phone(Output, question =>
            {
                Questions.Add(question);
                return answers.Dequeue();
            });
            phone.Start();
            return phone;
        }

        protected void Answer(params bool[] replies)
        {
            foreach (bool reply in replies)
                answers.Enqueue(reply);
        }

        protected static MainPage MainPageOf(Phone phone) => (MainPage)phone.Page;

        // The test server of Servers.xml, on this machine, for all tests; what it was asked, a line a request.
        protected static readonly StringWriter Requests = new StringWriter();

        static PhoneTest() => SpeedTestServer.Server.Start(8080, TextWriter.Synchronized(Requests));

        // A server of the test's own in place of the test server's city folder: answers latency.txt
        // after the latency delay, and the rest with the status and body given after the delay given
        // (never, with Timeout.Infinite).
        protected static HttpListener Serve(string folder, byte[] body, int delay, int latencyDelay = 0, int status = 200)
        {
            var listener = new HttpListener();
            listener.Prefixes.Add("http://localhost:8080/" + folder + "/");
            listener.Start();
            new Thread(() =>
            {
                while (listener.IsListening)
                {
                    HttpListenerContext context;
                    try { context = listener.GetContext(); }
                    catch (Exception) { return; }
                    byte[] answer = context.Request.Url.AbsolutePath.EndsWith("latency.txt") ? Encoding.ASCII.GetBytes("ok") : body;
                    if (answer != body || delay != Timeout.Infinite)
                        new Thread(() =>
                        {
                            try
                            {
                                Thread.Sleep(answer == body ? delay : latencyDelay);
                                context.Response.StatusCode = answer == body ? status : 200;
                                context.Response.ContentLength64 = answer.Length;
                                context.Response.OutputStream.Write(answer);
                                context.Response.Close();
                            }
                            catch (Exception)
                            {
                                // The test, and its listener, ended first.
                            }
                        }).Start();
                }
            }) { IsBackground = true }.Start();
            return listener;
        }

        public void Dispose()
        {
            foreach (string setting in new[] { "PHONE_LOCATION", "PHONE_NETWORK", "PHONE_THEME" })
                Environment.SetEnvironmentVariable(setting, null);
        }
    }
}
