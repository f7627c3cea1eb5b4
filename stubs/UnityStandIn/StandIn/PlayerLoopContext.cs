// Not Unity's: the synchronization context of the stand-in's player loop. Async code that awaits on the
// loop's thread continues there, between frames, as under Unity's own context.
using System;
using System.Collections.Generic;
using System.Threading;

namespace UnityStandIn
{
    internal sealed class PlayerLoopContext : SynchronizationContext
    {
        private readonly Thread _thread;
        private readonly Queue<(SendOrPostCallback callback, object state)> _queue = new Queue<(SendOrPostCallback, object)>();
        private readonly object _lock = new object();

        internal PlayerLoopContext(Thread thread) { _thread = thread; }

        public override SynchronizationContext CreateCopy() => this;

        public override void Post(SendOrPostCallback d, object state)
        {
            lock (_lock) { _queue.Enqueue((d, state)); Monitor.PulseAll(_lock); }
        }

        public override void Send(SendOrPostCallback d, object state)
        {
            if (Thread.CurrentThread == _thread) { d(state); return; }
            using (var done = new ManualResetEventSlim())
            {
                Post(s => { try { d(s); } finally { done.Set(); } }, state);
                done.Wait();
            }
        }

        // Runs what was posted before this call; what those callbacks post waits for the next frame.
        internal void Drain()
        {
            int count;
            lock (_lock) count = _queue.Count;
            for (int i = 0; i < count; i++)
            {
                (SendOrPostCallback callback, object state) item;
                lock (_lock) item = _queue.Dequeue();
                Engine.Guard(() => item.callback(item.state));
            }
        }

        // Waits for the next frame's time; the frame itself runs what is posted meanwhile.
        internal void RunUntil(double realSeconds)
        {
            lock (_lock)
            {
                double wait;
                while ((wait = realSeconds - Engine.RealSeconds) > 0)
                    Monitor.Wait(_lock, TimeSpan.FromSeconds(wait));
            }
        }
    }
}
