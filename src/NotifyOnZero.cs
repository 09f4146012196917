/*
 * Countdown helper: each Notify atomically decrements Remaining, and only the call that reaches
 * zero runs OnComplete.
 */
using System;
using System.Threading;

namespace BandWidth
{
    public class NotifyOnZero
    {
        public int Remaining;
        public Action OnComplete;

        public void Notify()
        {
            if (Interlocked.Decrement(ref Remaining) == 0)
                OnComplete();
        }
    }
}
