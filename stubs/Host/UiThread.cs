// The phone's main thread: one thread runs posted work and await continuations in order, as on a phone; it also
// gives Xamarin.Forms its timers and tells when the UI is idle (nothing queued, no request out, no handler waiting).
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Diagnostics.Tracing;
using System.Threading;
using Xamarin.Forms.Internals;

namespace QuataTix.Host
{
    public sealed class UiThread : SynchronizationContext, IPlatformServices, IDisposable
    {
        readonly BlockingCollection<Action> queue = new BlockingCollection<Action>();
        readonly List<Timer> timers = new List<Timer>();
        readonly Thread thread;
        int operations;
        int running;
        long lastWork = Stopwatch.GetTimestamp();

        public UiThread()
        {
            thread = new Thread(Loop) { IsBackground = true, Name = "UI" };
            thread.Start();
        }

        public List<Exception> Errors { get; } = new List<Exception>();
        public Func<bool> IsWaitingForUser { get; set; } = () => false;

        void Loop()
        {
            SetSynchronizationContext(this);
            foreach (var work in queue.GetConsumingEnumerable())
            {
                Interlocked.Exchange(ref running, 1);
                try
                {
                    work();
                }
                catch (Exception e)
                {
                    lock (Errors)
                        Errors.Add(e);
                    Console.WriteLine("! " + e.GetType().Name + ": " + e.Message);
                }
                finally
                {
                    Interlocked.Exchange(ref lastWork, Stopwatch.GetTimestamp());
                    Interlocked.Exchange(ref running, 0);
                }
            }
        }

        public override void Post(SendOrPostCallback d, object state)
        {
            // Unlike the base SynchronizationContext, which hands work to the thread pool, this
            // queues it for the single UI thread. After Dispose the work is dropped without error.
            if (!queue.IsAddingCompleted)
                queue.Add(() => d(state));
        }

        public override void Send(SendOrPostCallback d, object state)
        {
            // The base class runs the callback on the calling thread. Here it runs on the UI
            // thread, and the caller blocks until it ends.
            if (Thread.CurrentThread == thread)
                d(state);
            else
                Invoke(() => d(state));
        }

        public override void OperationStarted() => Interlocked.Increment(ref operations);

        public override void OperationCompleted() => Interlocked.Decrement(ref operations);

        public void BeginInvokeOnMainThread(Action action) => Post(_ => action(), null);

        public void StartTimer(TimeSpan interval, Func<bool> callback)
        {
            Timer timer = null;
            timer = new Timer(_ => Post(__ =>
            {
                if (!callback())
                    timer.Dispose();
            }, null), null, interval, interval);
            lock (timers)
                timers.Add(timer);
        }

        // Runs work on the UI thread and waits for it; its exception comes back to the caller.
        public T Invoke<T>(Func<T> work)
        {
            if (Thread.CurrentThread == thread)
                return work();
            T result = default(T);
            Exception error = null;
            using (var done = new ManualResetEventSlim())
            {
                queue.Add(() =>
                {
                    try { result = work(); }
                    catch (Exception e) { error = e; }
                    finally { done.Set(); }
                });
                done.Wait();
            }
            if (error != null)
                System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(error).Throw();
            return result;
        }

        public void Invoke(Action work) => Invoke<object>(() => { work(); return null; });

        // Idle: nothing queued or running, no HTTP request out, no async handler still running (unless it waits for
        // the user, e.g. on an alert), and quiet for a moment. Gives up after the timeout.
        public void WaitIdle(TimeSpan timeout)
        {
            var deadline = Stopwatch.GetTimestamp() + (long)(timeout.TotalSeconds * Stopwatch.Frequency);
            while (Stopwatch.GetTimestamp() < deadline)
            {
                bool quiet = queue.Count == 0 && Volatile.Read(ref running) == 0 && HttpTracker.InFlight == 0
                    && (Volatile.Read(ref operations) <= 0 || IsWaitingForUser())
                    && Stopwatch.GetTimestamp() - Interlocked.Read(ref lastWork) > Stopwatch.Frequency / 15
                    && Stopwatch.GetTimestamp() - HttpTracker.LastDone > Stopwatch.Frequency / 5;
                if (quiet)
                    return;
                Thread.Sleep(10);
            }
        }

        public void Dispose()
        {
            lock (timers)
                foreach (var timer in timers)
                    timer.Dispose();
            queue.CompleteAdding();
        }
    }

    // Counts the HTTP requests the app has out, through HttpClient's own events: a request ends after its body is read,
    // just before the awaiting code goes on.
    sealed class HttpTracker : EventListener
    {
        static HttpTracker listener;
        static int inFlight;
        static long lastDone;

        public static int InFlight => Volatile.Read(ref inFlight);

        // When the last request ended.
        public static long LastDone => Interlocked.Read(ref lastDone);

        public static void Start()
        {
            if (listener == null)
                listener = new HttpTracker();
        }

        protected override void OnEventSourceCreated(EventSource source)
        {
            if (source.Name == "System.Net.Http")
                EnableEvents(source, EventLevel.Informational);
        }

        protected override void OnEventWritten(EventWrittenEventArgs e)
        {
            if (e.EventName == "RequestStart")
                Interlocked.Increment(ref inFlight);
            else if (e.EventName == "RequestStop")
            {
                Interlocked.Exchange(ref lastDone, Stopwatch.GetTimestamp());
                Interlocked.Decrement(ref inFlight);
            }
        }
    }
}
