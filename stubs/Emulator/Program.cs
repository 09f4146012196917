// Stand-in for the Windows Phone 7.1 emulator: starts the app and reads commands from the console.
using System;

namespace Emulator
{
    public static class Program
    {
        public static void Main()
        {
            var phone = new Phone(Console.Out, Answer);
            phone.Start();
            Console.WriteLine("commands: tap NAME [N], pick NAME N, hold NAME N, appbar N, menu N, back, wait SECONDS, quit");
            string line;
            while (!phone.Closed && (line = Console.ReadLine()) != null)
                phone.Run(line);
        }

        // A question waits for OK or Cancel; the end of the input answers Cancel.
        static bool Answer(string question)
        {
            while (true)
            {
                Console.Write("OK or Cancel? ");
                string reply = Console.ReadLine()?.Trim().ToLowerInvariant();
                if (reply == null || reply == "cancel")
                    return false;
                if (reply == "ok")
                    return true;
            }
        }
    }
}
