// Stand-in for the Windows Phone 7.1 emulator: starts the app and reads commands from the console.
// The app keeps running while a command is typed.
using System;
using System.Collections.Concurrent;
using System.Threading;

namespace Emulator
{
    public static class Program
    {
        static readonly BlockingCollection<string> lines = new BlockingCollection<string>();

        public static void Main()
        {
            new Thread(() =>
            {
                string line;
                while ((line = Console.ReadLine()) != null)
                    lines.Add(line);
                lines.CompleteAdding();
            }) { IsBackground = true }.Start();
            var phone = new Phone(Console.Out, Answer);
            phone.Start();
            Console.WriteLine("commands: tap NAME [N], pick NAME N, hold NAME N, appbar N, menu N, back, wait SECONDS, quit");
            while (!phone.Closed && !lines.IsCompleted)
            {
                if (lines.TryTake(out string command))
                    phone.Run(command);
                else
                    phone.Wait(0.05, false);
            }
        }

        // A question waits for OK or Cancel; the end of the input answers Cancel.
        static bool Answer(string question)
        {
            while (true)
            {
                Console.Write("OK or Cancel? ");
                if (!lines.TryTake(out string reply, Timeout.Infinite))
                    return false;
                reply = reply.Trim().ToLowerInvariant();
                if (reply == "ok" || reply == "cancel")
                    return reply == "ok";
            }
        }
    }
}
