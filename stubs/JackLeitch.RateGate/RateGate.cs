// Stand-in for JackLeitch.RateGate (not served by any registry): lets at most a given number of
// callers through in any span of one time unit; the rest wait.
using System;
using System.Collections.Generic;
using System.Threading;

namespace JackLeitch.RateGate
{
    public class RateGate
    {
        private readonly int occurrences;
        private readonly TimeSpan timeUnit;
        private readonly Queue<DateTime> passed = new Queue<DateTime>();
        private readonly object gate = new object();

        public RateGate(int occurrences, TimeSpan timeUnit)
        {
            this.occurrences = occurrences;
            this.timeUnit = timeUnit;
        }

        /// <summary>
        /// Blocks until fewer than the allowed number of callers passed within the last time unit.
        /// </summary>
        public void WaitToProceed()
        {
            lock (gate)
            {
                while (passed.Count >= occurrences)
                {
                    var wait = passed.Peek() + timeUnit - DateTime.UtcNow;
                    if (wait > TimeSpan.Zero)
                    {
                        Thread.Sleep(wait);
                    }
                    passed.Dequeue();
                }
                passed.Enqueue(DateTime.UtcNow);
            }
        }
    }
}
