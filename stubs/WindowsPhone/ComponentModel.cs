// Stand-in for the Windows Phone 7.1 SDK's BackgroundWorker and the event arguments of its
// asynchronous calls: as on the phone, a worker's completion arrives on the UI thread through the
// dispatcher, whichever thread started it.
using System;
using System.Threading.Tasks;
using System.Windows.Threading;

namespace System.ComponentModel
{
    public class AsyncCompletedEventArgs : EventArgs
    {
        public AsyncCompletedEventArgs(Exception error, bool cancelled, object userState)
        {
            Error = error; Cancelled = cancelled; UserState = userState;
        }
        public Exception Error { get; }
        public bool Cancelled { get; }
        public object UserState { get; }
    }

    public class ProgressChangedEventArgs : EventArgs
    {
        public ProgressChangedEventArgs(int progressPercentage, object userState)
        {
            ProgressPercentage = progressPercentage; UserState = userState;
        }
        public int ProgressPercentage { get; }
        public object UserState { get; }
    }

    public delegate void DoWorkEventHandler(object sender, DoWorkEventArgs e);
    public delegate void RunWorkerCompletedEventHandler(object sender, RunWorkerCompletedEventArgs e);

    public class DoWorkEventArgs : EventArgs
    {
        public object Result { get; set; }
    }

    public class RunWorkerCompletedEventArgs : AsyncCompletedEventArgs
    {
        readonly object result;
        public RunWorkerCompletedEventArgs(object result, Exception error, bool cancelled) : base(error, cancelled, null) { this.result = result; }
        // As the phone's: the result of a worker that failed throws its error.
        public object Result => Error == null ? result : throw new System.Reflection.TargetInvocationException(Error);
    }

    public class BackgroundWorker
    {
        readonly Dispatcher dispatcher = Dispatcher.Current;

        public bool WorkerReportsProgress { get; set; }
        public bool WorkerSupportsCancellation { get; set; }

        public event DoWorkEventHandler DoWork;
        public event RunWorkerCompletedEventHandler RunWorkerCompleted;

        /// <summary>
        /// Unlike the library's, a second call while the worker is still busy starts another run
        /// instead of throwing InvalidOperationException, and there is no IsBusy to check.
        /// </summary>
        public void RunWorkerAsync()
        {
            dispatcher.Count(1);
            Task.Run(() =>
            {
                var work = new DoWorkEventArgs();
                Exception error = null;
                try
                {
                    DoWork?.Invoke(this, work);
                }
                catch (Exception e)
                {
                    error = e;
                }
                dispatcher.BeginInvoke(() => RunWorkerCompleted?.Invoke(this, new RunWorkerCompletedEventArgs(error == null ? work.Result : null, error, false)));
                dispatcher.Count(-1);
            });
        }
    }
}
