// Stand-in for Android's main looper thread: one UI thread running queued messages, with its SynchronizationContext.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;

namespace Android.App
{
    internal sealed class UiLoop : SynchronizationContext
    {
        private sealed class Message
        {
            public long Due, Seq;
            public Action Action;
            public object Owner;
        }

        public static readonly UiLoop Main = new UiLoop();

        private readonly List<Message> queue = new List<Message>();
        private readonly Stopwatch clock = Stopwatch.StartNew();
        private readonly Thread thread;
        private long seq, lastActivity;
        private bool running;
        private int pendingAsync;

        private UiLoop()
        {
            // As a background thread it does not keep the process alive, unlike Android's main
            // thread, which lasts as long as the app.
            thread = new Thread(Loop) { IsBackground = true, Name = "UI" };
            thread.Start();
        }

        public bool IsCurrent => Thread.CurrentThread == thread;

        public long Now => clock.ElapsedMilliseconds;

        public void Enqueue(Action action, long delayMs = 0, object owner = null)
        {
            lock (queue)
            {
                queue.Add(new Message { Due = Now + Math.Max(0, delayMs), Seq = seq++, Action = action, Owner = owner });
                lastActivity = Now;
                Monitor.PulseAll(queue);
            }
        }

        // Drops the queued messages of an owner (a Handler).
        public void Remove(object owner)
        {
            lock (queue)
            {
                queue.RemoveAll(m => m.Owner == owner);
            }
        }

        private void Loop()
        {
            SetSynchronizationContext(this);
            while (true)
            {
                Message next;
                lock (queue)
                {
                    while (true)
                    {
                        next = null;
                        foreach (var m in queue)
                        {
                            if (next == null || m.Due < next.Due || (m.Due == next.Due && m.Seq < next.Seq))
                            {
                                next = m;
                            }
                        }
                        if (next != null && next.Due <= Now)
                        {
                            break;
                        }
                        Monitor.Wait(queue, next == null ? Timeout.Infinite : (int)Math.Clamp(next.Due - Now, 1, int.MaxValue));
                    }
                    queue.Remove(next);
                    running = true;
                }
                try
                {
                    next.Action();
                }
                catch (Exception ex)
                {
                    // After AndroidHost.Crash returns, the loop goes on to the next message. On
                    // Android, an uncaught exception on the main thread ends the app.
                    AndroidHost.Crash(ex);
                }
                finally
                {
                    lock (queue)
                    {
                        running = false;
                        lastActivity = Now;
                        Monitor.PulseAll(queue);
                    }
                }
            }
        }

        // Idle: nothing running, nothing due soon, and quiet for a while (longer while async void work is pending).
        public bool WaitIdle(int ms)
        {
            if (IsCurrent)
            {
                throw new InvalidOperationException("WaitIdle would wait for itself on the UI thread");
            }
            var deadline = Now + ms;
            lock (queue)
            {
                while (true)
                {
                    var quiet = Volatile.Read(ref pendingAsync) > 0 ? 1000 : 100;
                    var busy = running || queue.Exists(m => m.Due <= Now + quiet);
                    if (!busy && Now - lastActivity >= quiet)
                    {
                        return true;
                    }
                    if (Now >= deadline)
                    {
                        return false;
                    }
                    Monitor.Wait(queue, 20);
                }
            }
        }

        public override void Post(SendOrPostCallback d, object state) => Enqueue(() => d(state));

        public override void Send(SendOrPostCallback d, object state)
        {
            if (IsCurrent)
            {
                d(state);
            }
            else
            {
                AndroidHost.Run(() => d(state));
            }
        }

        public override SynchronizationContext CreateCopy() => this;

        // async void methods (lifecycle overrides, click handlers) report here while they run.
        public override void OperationStarted() => Interlocked.Increment(ref pendingAsync);

        public override void OperationCompleted()
        {
            Interlocked.Decrement(ref pendingAsync);
            lock (queue)
            {
                lastActivity = Now;
            }
        }
    }
}
