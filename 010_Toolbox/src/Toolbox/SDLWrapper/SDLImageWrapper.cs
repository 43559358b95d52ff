/*
 * Holds the native video object, its lock and the last frame's buffer and size; Dispose releases
 * the native side through CleanUp.
 */
using System;

namespace Toolbox.SDLWrapper
{
	public partial class SDLImageWrapper : IDisposable
	{
		private unsafe SDLVideo* _video;
		private object _mutex;
		private byte[] _lastBuffer;
		private int _lastWidth;
		private int _lastHeight;

		protected virtual void Dispose(bool disposing)
		{
			if (disposing)
			{
				CleanUp();
			}
		}

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}
	}
}
