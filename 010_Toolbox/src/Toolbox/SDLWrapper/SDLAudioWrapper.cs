/*
 * Owns one native audio object created by NativeModule from a name and forwards each operation to
 * it under a private lock. Each locked method checks the pointer first, so after disposal calls do
 * nothing or return fallback values. Dispose destroys and frees the object, then nulls the
 * pointer.
 */
using System;

namespace Toolbox.SDLWrapper
{
	public class SDLAudioWrapper : IDisposable
	{
		private unsafe SDLAudio* _audio;
		private object _mutex;

		public unsafe SDLAudioWrapper(string name)
		{
			_mutex = new object();
			// The result of CreateAudio is cast without a check; a null here sends every later
			// call down its fallback path.
			_audio = (SDLAudio*)NativeModule.CreateAudio(name);
		}

		private unsafe void CleanUp()
		{
			using (new MonitorLock(_mutex))
			{
				SDLAudio* audio = _audio;
				if (audio == null)
					return;
				NativeModule.DestroyAudio(audio);
				// Frees the 112 bytes that SDLAudio declares, after DestroyAudio has run; nulling
				// the pointer afterwards makes a second CleanUp return early.
				NativeModule.delete(audio, 112ul);
				_audio = null;
			}
		}

		public unsafe void* GetAudioInterface()
		{
			return _audio;
		}

		public unsafe void Close()
		{
			using (new MonitorLock(_mutex))
			{
				if (_audio == null)
					return;
				NativeModule.CloseAudio(_audio);
			}
		}

		public unsafe bool Initialize(int rate, int bits, int channels)
		{
			using (new MonitorLock(_mutex))
			{
				if (_audio == null)
					return false;
				return NativeModule.InitializeAudio(_audio, rate, bits, channels);
			}
		}

		public unsafe void SetVolume(double volume)
		{
			using (new MonitorLock(_mutex))
			{
				if (_audio == null)
					return;
				NativeModule.SetAudioVolume(_audio, volume);
			}
		}

		public unsafe double GetVolume()
		{
			using (new MonitorLock(_mutex))
			{
				if (_audio == null)
					return 0d;
				return NativeModule.GetAudioVolume(_audio);
			}
		}

		public unsafe double GetBufferedSeconds()
		{
			using (new MonitorLock(_mutex))
			{
				// -1 tells the caller there is no audio object, which keeps it apart from an empty
				// buffer's 0 seconds.
				if (_audio == null)
					return -1d;
				return NativeModule.GetAudioBufferedSeconds(_audio);
			}
		}

		public unsafe void Pause(int on)
		{
			using (new MonitorLock(_mutex))
			{
				if (_audio == null)
					return;
				NativeModule.PauseAudio(_audio, on);
			}
		}

		public unsafe double PopFront()
		{
			using (new MonitorLock(_mutex))
			{
				if (_audio == null)
					return 0d;
				return NativeModule.PopAudioFront(_audio);
			}
		}

		public unsafe void Flush()
		{
			using (new MonitorLock(_mutex))
			{
				if (_audio == null)
					return;
				NativeModule.FlushAudio(_audio);
			}
		}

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
