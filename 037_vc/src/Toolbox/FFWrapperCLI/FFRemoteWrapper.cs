/*
 * Lets managed callers wait on a remote engine's seek through native calls, reading the shared
 * engine pointer under _mutex. If no engine is set, the waits return without calling native code.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;


namespace Toolbox.FFWrapperCLI
{
    public partial class FFRemoteWrapper : FFWrapper
    {

		public unsafe FFRemoteEngine* _GetRemoteEngine()
		{
			// The cast is unchecked: it yields null when no engine is set and assumes that any
			// engine that is set is an FFRemoteEngine.
			return (FFRemoteEngine*)this._engine;
		}

		public unsafe void WaitForSeek()
		{
			FFEngine* engine;
			// The pointer is read and used inside one lock, so other code that also locks _mutex
			// cannot change it in between.
			lock (this._mutex)
			{
				engine = this._engine;
				if (engine != null)
				{
					Module.waitForSeek((FFRemoteEngine*)engine);
				}
			}
			GC.KeepAlive(this);
		}

		[return: MarshalAs(UnmanagedType.U1)]
		public unsafe bool WaitForSeek(double seekTo)
		{
			bool result;
			FFEngine* engine;
			lock (this._mutex)
			{
				engine = this._engine;
				// With no engine, the method reports false instead of waiting.
				if (engine == null)
				{
					GC.KeepAlive(this);
					return false;
				}
				result = Module.waitForSeek((FFRemoteEngine*)engine, seekTo);
			}
			GC.KeepAlive(this);
			return result;
		}

		[HandleProcessCorruptedStateExceptions]
		protected override void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
		{
			if (disposing)
			{
				try
				{
					this._DeleteEngine();
				}
				finally
				{
					base.Dispose(true);
				}
			}
			else
			{
				try
				{
					this._DeleteEngine();
				}
				finally
				{
					base.Dispose(false);
				}
			}
		}
    }
}
