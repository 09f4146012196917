// Stand-in for the Windows Phone 7.1 SDK (Silverlight for Windows Phone): the UI thread's dispatcher,
// its timers and its SynchronizationContext. The host pumps the queue.
using System;
using System.Collections.Generic;
using System.Threading;

namespace System.Windows.Threading
{
    public class Dispatcher
    {
        internal static Dispatcher Current = new Dispatcher();

        readonly Queue<Action> queue = new Queue<Action>();
        readonly List<DispatcherTimer> timers = new List<DispatcherTimer>();
        readonly SynchronizationContext context;
        int operations;

        Dispatcher() { context = new DispatcherContext(this); }

        // A new UI thread for a new start of the app: the calling thread, whose
        // SynchronizationContext hands WebClient's and BackgroundWorker's events to it.
        internal static void Reset()
        {
            Current = new Dispatcher();
            SynchronizationContext.SetSynchronizationContext(Current.context);
        }

        /// <summary>
        /// Returns nothing here, where Silverlight's BeginInvoke returns a DispatcherOperation.
        /// </summary>
        public void BeginInvoke(Action a)
        {
            lock (queue)
            {
                queue.Enqueue(a);
                Monitor.PulseAll(queue);
            }
        }

        internal void Count(int delta)
        {
            lock (queue)
            {
                operations += delta;
                Monitor.PulseAll(queue);
            }
        }

        internal void Timer(DispatcherTimer timer, bool running)
        {
            lock (queue)
            {
                timers.Remove(timer);
                if (running)
                    timers.Add(timer);
            }
        }

        internal bool IsRunning(DispatcherTimer timer)
        {
            lock (queue)
                return timers.Contains(timer);
        }

        // Runs the queued work and the timers that fall due until the time given, or with idle,
        // sooner once nothing is queued and no asynchronous operation is outstanding.
        internal void Run(DateTime until, bool idle)
        {
            while (true)
            {
                Action next = null;
                lock (queue)
                {
                    DateTime now = DateTime.Now;
                    foreach (DispatcherTimer timer in timers)
                        if (timer.Due <= now)
                        {
                            timer.Due = now + timer.Interval;
                            queue.Enqueue(timer.RaiseTick);
                        }
                    if (queue.Count > 0)
                        next = queue.Dequeue();
                    else if (now >= until || idle && operations == 0)
                        return;
                    else
                        Monitor.Wait(queue, 10);
                }
                if (next != null)
                    Execute(next);
            }
        }

        static void Execute(Action work)
        {
            try
            {
                work();
            }
            catch (Exception e)
            {
                if (Application.Current == null || !Application.Current.Handle(e))
                    throw;
            }
        }

        sealed class DispatcherContext : SynchronizationContext
        {
            readonly Dispatcher dispatcher;
            internal DispatcherContext(Dispatcher dispatcher) { this.dispatcher = dispatcher; }

            public override void Post(SendOrPostCallback d, object state) => dispatcher.BeginInvoke(() => d(state));
            public override void OperationStarted() => dispatcher.Count(1);
            public override void OperationCompleted() => dispatcher.Count(-1);
            public override SynchronizationContext CreateCopy() => this;
        }
    }

    public class DispatcherTimer
    {
        readonly Dispatcher dispatcher = Dispatcher.Current;
        internal DateTime Due;

        /// <summary>
        /// Any value is accepted here, where Silverlight's DispatcherTimer rejects a negative
        /// interval with ArgumentOutOfRangeException.
        /// </summary>
        public TimeSpan Interval { get; set; }
        public event EventHandler Tick;

        public void Start()
        {
            Due = DateTime.Now + Interval;
            dispatcher.Timer(this, true);
        }

        public void Stop() => dispatcher.Timer(this, false);

        internal void RaiseTick()
        {
            if (dispatcher.IsRunning(this))
                Tick?.Invoke(this, EventArgs.Empty);
        }
    }
}
