using System;
using System.Threading;

namespace ralvaTra.Acquire.ViewModels
{
	/// <summary>
	/// Holds a named system mutex until disposed, so processes sharing the key (e.g. several
	/// Acquire instances writing the last used perspective file) take turns.
	/// </summary>
	public sealed class CrossProcessLock : IDisposable
	{
		private readonly Mutex _mutex;

		public CrossProcessLock(string key)
		{
			_mutex = new Mutex(false, "ralvaTra_" + key);
			try
			{
				_mutex.WaitOne();
			}
			catch (AbandonedMutexException)
			{
				// The previous holder ended without releasing; the lock is ours now.
			}
		}

		public void Dispose()
		{
			_mutex.ReleaseMutex();
			_mutex.Dispose();
		}
	}
}
