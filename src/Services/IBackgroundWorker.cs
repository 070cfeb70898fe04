/*
 * Contract for a worker that runs a supplied async delegate, can be stopped, and raises an event
 * once stopped.
 */
using System;
using System.Threading.Tasks;

public interface IBackgroundWorker
{
	event EventHandler WorkerStopped;
	void StartWorker(Func<Task> backgroundWork);
	void StopWorker();
	Func<Task> BackgroundWork { get; }
	Task<bool> IsDataAvailableToSync();
}
