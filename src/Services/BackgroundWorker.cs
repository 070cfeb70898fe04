/*
 * Keeps one Xamarin.Forms timer alive while running and stamps each start with a counter, so a
 * timer can tell whether it belongs to the current start.
 */
using System;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace QuataTix.Services
{
    /// <summary>
    /// Runs the background work now and then every few minutes, until stopped.
    /// </summary>
    public class BackgroundWorker : IBackgroundWorker
    {
        private static readonly TimeSpan Interval = TimeSpan.FromMinutes(5);
        private bool running;
        private int starts;

        public event EventHandler WorkerStopped;

        public Func<Task> BackgroundWork { get; private set; }

        public void StartWorker(Func<Task> backgroundWork)
        {
            // Stored before the running check, so a call made while running only swaps the work
            // that the live timer invokes.
            BackgroundWork = backgroundWork;
            if (running)
                return;

            running = true;
            var start = ++starts;
            BackgroundWork();
            Device.StartTimer(Interval, () =>
            {
                // A timer left from before a StopWorker holds an older number and returns false,
                // ending itself, so a stop followed by a quick restart never leaves two timers
                // calling the work.
                if (running && start == starts)
                    BackgroundWork();
                return running && start == starts;
            });
        }

        public void StopWorker()
        {
            running = false;
            WorkerStopped?.Invoke(this, EventArgs.Empty);
        }

        public Task<bool> IsDataAvailableToSync()
        {
            return Task.FromResult(false);
        }
    }
}
