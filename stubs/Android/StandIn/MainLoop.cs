// Stands in for Android's main (UI) thread and its Looper: one thread running posted work in order,
// with delayed posts, and a SynchronizationContext so awaits come back to it.
using System;
using System.Collections.Generic;
using System.Threading;

namespace StandIn
{
    internal sealed class MainLoop
    {
        sealed class Item
        {
            public long Due;
            public long Seq;
            public Action Work;
            public bool Quiet;
        }

        readonly object _lock = new object();
        readonly List<Item> _items = new List<Item>();
        readonly Thread _thread;
        long _seq;
        bool _stop;
        long _lastBusy;
        bool _running;

        public static MainLoop Current { get; private set; }
        public event Action AfterBatch;

        public MainLoop()
        {
            _thread = new Thread(Run) { IsBackground = true, Name = "main" };
            Current = this;
            _lastBusy = Now;
            _thread.Start();
        }

        static long Now => Environment.TickCount64;

        public bool IsMainThread => Thread.CurrentThread == _thread;

        public void Post(Action work) => PostDelayed(work, 0);

        /// <summary>Posts work to the current main loop; runs it now when there is none.</summary>
        public static void PostOrRun(Action work)
        {
            var loop = Current;
            if (loop != null)
                loop.Post(work);
            else
                work();
        }

        public void PostDelayed(Action work, long delayMs) => PostDelayed(work, delayMs, false);

        /// <summary>Quiet work (timer ticks, animation frames) does not count against idleness.</summary>
        public void PostDelayed(Action work, long delayMs, bool quiet)
        {
            lock (_lock)
            {
                _items.Add(new Item { Due = Now + Math.Max(0, delayMs), Seq = _seq++, Work = work, Quiet = quiet });
                Monitor.PulseAll(_lock);
            }
        }

        /// <summary>Runs work on the main thread and waits for it (inline when already there).</summary>
        public void Invoke(Action work)
        {
            if (IsMainThread)
            {
                work();
                return;
            }
            Exception error = null;
            using (var done = new ManualResetEventSlim())
            {
                Post(() =>
                {
                    try { work(); }
                    catch (Exception e) { error = e; }
                    finally { done.Set(); }
                });
                done.Wait();
            }
            if (error != null)
                throw new AggregateException(error);
        }

        public T Invoke<T>(Func<T> work)
        {
            T result = default;
            Invoke(() => { result = work(); });
            return result;
        }

        /// <summary>Nothing ready to run, nothing running, and the last work ended idleMs ago.</summary>
        public bool IsIdle(long idleMs)
        {
            lock (_lock)
            {
                if (_running)
                    return false;
                long now = Now;
                foreach (var it in _items)
                    if (!it.Quiet && it.Due <= now + idleMs)
                        return false;
                return now - _lastBusy >= idleMs;
            }
        }

        public void Stop()
        {
            lock (_lock)
            {
                // Unlike Android, whose main Looper refuses to quit, this loop can be stopped, and
                // work still queued then never runs.
                _stop = true;
                Monitor.PulseAll(_lock);
            }
            if (!IsMainThread)
                _thread.Join(2000);
            if (Current == this)
                Current = null;
        }

        void Run()
        {
            SynchronizationContext.SetSynchronizationContext(new MainContext(this));
            while (true)
            {
                Item next = null;
                lock (_lock)
                {
                    while (!_stop)
                    {
                        long now = Now;
                        Item best = null;
                        foreach (var it in _items)
                            if (best == null || it.Due < best.Due || (it.Due == best.Due && it.Seq < best.Seq))
                                best = it;
                        if (best != null && best.Due <= now)
                        {
                            _items.Remove(best);
                            next = best;
                            _running = true;
                            break;
                        }
                        Monitor.Wait(_lock, best == null ? 1000 : (int)Math.Min(1000, best.Due - now));
                    }
                    if (_stop)
                        return;
                }
                try
                {
                    next.Work();
                }
                catch (Exception e)
                {
                    // A throwing work item is logged and noted on the screen and the loop goes on,
                    // whereas on Android an uncaught exception on the main thread ends the app.
                    Console.Error.WriteLine("[main] unhandled: " + e);
                    DeviceOutput.Note("[error] " + (e.InnerException ?? e).Message);
                }
                bool empty;
                lock (_lock)
                {
                    long now = Now;
                    empty = !_items.Exists(i => i.Due <= now);
                }
                if (empty)
                {
                    try { AfterBatch?.Invoke(); }
                    catch (Exception e) { Console.Error.WriteLine("[main] " + e); }
                }
                lock (_lock)
                {
                    _running = false;
                    if (!next.Quiet)
                        _lastBusy = Now;
                }
            }
        }

        sealed class MainContext : SynchronizationContext
        {
            readonly MainLoop _loop;

            public MainContext(MainLoop loop) { _loop = loop; }

            public override void Post(SendOrPostCallback d, object state) => _loop.Post(() => d(state));

            public override void Send(SendOrPostCallback d, object state) => _loop.Invoke(() => d(state));

            public override SynchronizationContext CreateCopy() => this;
        }
    }
}
