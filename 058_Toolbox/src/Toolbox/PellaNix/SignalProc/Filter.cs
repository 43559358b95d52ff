/*
 * Gives an internal class the standard dispose pattern with no resources: Dispose forwards to an
 * empty virtual Dispose(true), then calls GC.SuppressFinalize.
 */
using System;

namespace Toolbox.PellaNix.SignalProc
{
	internal class Filter : IDisposable
	{
		public Filter()
		{
		}
		#region --------------- Public members ------------------

		#region IDisposable Members

		protected virtual void Dispose([System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)] bool disposing)
		{
		}

		#endregion
		public void Dispose()
		{
			this.Dispose(true);
			GC.SuppressFinalize(this);
		}
    
		#endregion --------------- Public members ------------------
	}
}
