using System;
using System.Collections.Generic;
using System.IO;
using System.IO.IsolatedStorage;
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
            foreach (bool reply in replies)
                answers.Enqueue(reply);
            var phone = new Phone(Output, question =>
            {
                Questions.Add(question);
                return answers.Dequeue();
            });
            phone.Start();
            return phone;
        }

        protected static MainPage Main(Phone phone) => (MainPage)phone.Page;

        public void Dispose()
        {
            foreach (string setting in new[] { "PHONE_LOCATION", "PHONE_NETWORK", "PHONE_THEME" })
                Environment.SetEnvironmentVariable(setting, null);
        }
    }
}
