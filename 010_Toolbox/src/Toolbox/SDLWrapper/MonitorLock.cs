/*
 * Scoped lock: the constructor enters the monitor of the given object and Dispose exits it, so a
 * using block holds the lock for its body.
 */
using System;
using System.Runtime.InteropServices;
using System.Threading;

namespace Toolbox.SDLWrapper
{
	internal class MonitorLock : IDisposable
	{
		public MonitorLock(object o)
		{
			this._o = o;
			Monitor.Enter(this._o);
			GC.KeepAlive(this);
		}

		protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
		{
			if (disposing)
			{
				Monitor.Exit(this._o);
				GC.KeepAlive(this);
			}
		}

		public void Dispose()
		{
			this.Dispose(true);
			GC.SuppressFinalize(this);
			GC.KeepAlive(this);
		}

		private object _o;
	}
}
