// Stand-in for the phone's UI thread: one thread that runs posted work in order.
using System;
using System.Collections.Concurrent;
using System.Threading;
using System.Threading.Tasks;

namespace StandIn.Platform
{
    /// <summary>
    /// Run turns the calling thread into a loop installed as the synchronization context, posts
    /// main, and drains posted work until main's task ends, then rethrows any failure; Send off the
    /// loop blocks until its work runs.
    /// </summary>
    public class MainLoop : SynchronizationContext
    {
        private readonly BlockingCollection<(SendOrPostCallback Callback, object State)> _queue = new BlockingCollection<(SendOrPostCallback, object)>();
        private Thread _thread;

        public static MainLoop Current { get; private set; }

        /// <summary>When the last posted work ran; the text screen waits for a quiet spell.</summary>
        public DateTime LastWork { get; private set; } = DateTime.UtcNow;

        public bool IsOnLoop => Thread.CurrentThread == _thread;

        public int Pending => _queue.Count;

        public override void Post(SendOrPostCallback d, object state)
        {
            _queue.Add((d, state));
        }

        public override void Send(SendOrPostCallback d, object state)
        {
            if (IsOnLoop)
            {
                d(state);
                return;
            }

            using (var done = new ManualResetEventSlim())
            {
                Post(s => { d(s); done.Set(); }, state);
                done.Wait();
            }
        }

        /// <summary>Runs the work on this thread until it completes.</summary>
        public static void Run(Func<Task> main)
        {
            var loop = new MainLoop { _thread = Thread.CurrentThread };
            Current = loop;
            SetSynchronizationContext(loop);
            Task mainTask = null;
            loop.Post(_ =>
            {
                mainTask = main();
                mainTask.ContinueWith(t => loop._queue.CompleteAdding(), TaskScheduler.Default);
            }, null);
            foreach (var (callback, state) in loop._queue.GetConsumingEnumerable())
            {
                callback(state);
                loop.LastWork = DateTime.UtcNow;
            }

            mainTask.GetAwaiter().GetResult();
        }
    }
}
