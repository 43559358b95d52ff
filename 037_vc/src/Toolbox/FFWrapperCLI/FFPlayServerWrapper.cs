/*
 * Exposes a play server's client list and outgoing packet count by forwarding each call to a
 * serializer object while holding a lock on that same object. Dispose deletes the engine first and
 * then lets the base class finish.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;


namespace Toolbox.FFWrapperCLI
{
    public partial class FFPlayServerWrapper : FFWrapper, IFFSerializeWrapper
    {

		/// <summary>
		/// Serves as both the call target and the lock object; if it is null, each lock below
		/// throws before anything is forwarded.
		/// </summary>
		private FFSerializeWrapper _serialize;

		public virtual FFOutgoingWrapper AddClient()
		{
			FFOutgoingWrapper result;
			lock (this._serialize)
			{
				result = this._serialize.AddClient();
			}
			// Keeps the wrapper reachable until the forwarded call has returned.
			GC.KeepAlive(this);
			return result;
		}

		public virtual void RemoveClient(FFOutgoingWrapper o)
		{
			lock (this._serialize)
			{
				this._serialize.RemoveClient(o);
			}
			GC.KeepAlive(this);
		}

		public virtual void SetNumberOutgoingPackets(uint outgoings)
		{
			lock (this._serialize)
			{
				this._serialize.SetNumberOutgoingPackets(outgoings);
			}
			GC.KeepAlive(this);
		}

		public virtual uint GetNumberOutgoingPackets()
		{
			uint result;
			lock (this._serialize)
			{
				result = this._serialize.GetNumberOutgoingPackets();
			}
			GC.KeepAlive(this);
			return result;
		}

		[HandleProcessCorruptedStateExceptions]
		protected override void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
		{
			if (disposing)
			{
				// The finally block still runs base cleanup if deleting the engine throws; the
				// false branch below does the same with false.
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
