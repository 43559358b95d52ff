/*
 * Renders frames into a native child window hosted in WPF. BuildWindowCore creates a plain static
 * child window at the render size; once WPF has built it, CreateWindow attaches an SDLImageWrapper
 * that creates the native video surface on that handle. Frames then pass through WritePixels, and
 * the wrapper keeps the last frame so Zoom can redraw it at once. DestroyWindowCore drops the
 * wrapper before destroying the window, and the wrapper's calls are serialized by one lock.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;

namespace Toolbox.SDLWrapper
{
	public enum SDLFormat
	{
		IYUV
	}

	public partial class SDLImageWrapper
	{
		public unsafe SDLImageWrapper(IntPtr window, int width, int height, int renderWidth, int renderHeight, SDLFormat format)
		{
			_mutex = new object();
			_video = (SDLVideo*)NativeModule.CreateVideo(window, width, height, renderWidth, renderHeight, (int)format);
		}

		/// <summary>
		/// False when the frame does not fit the surface, so the caller rebuilds it.
		/// </summary>
		public unsafe bool WritePixels(int width, int height, byte[] buffer)
		{
			using (new MonitorLock(_mutex))
			{
				if (_video == null)
					return false;
				// The frame is stored before the native write, so a later Zoom redraws it even if
				// this write returned false.
				_lastBuffer = buffer;
				_lastWidth = width;
				_lastHeight = height;
				return NativeModule.WriteVideo(_video, width, height, buffer);
			}
		}

		/// <summary>
		/// Shows the given part of the image and redraws the last frame with it.
		/// </summary>
		public unsafe void Zoom(int x, int y, int width, int height)
		{
			using (new MonitorLock(_mutex))
			{
				if (_video == null)
					return;
				NativeModule.ZoomVideo(_video, x, y, width, height);
				// Before the first frame, only the zoom region changes.
				if (_lastBuffer != null)
					NativeModule.WriteVideo(_video, _lastWidth, _lastHeight, _lastBuffer);
			}
		}

		public void ResetZoom()
		{
			// The region is the whole last frame; before any frame this passes 0 by 0.
			Zoom(0, 0, _lastWidth, _lastHeight);
		}

		private unsafe void CleanUp()
		{
			using (new MonitorLock(_mutex))
			{
				if (_video == null)
					return;
				NativeModule.DestroyVideo(_video);
				// Later WritePixels and Zoom calls see null and return early.
				_video = null;
			}
		}
	}

	/// <summary>
	/// Hosts a child window in WPF that an SDLImageWrapper renders into.
	/// </summary>
	public class SDLHost : HwndHost
	{
		private int _width, _height, _renderWidth, _renderHeight;
		private SDLFormat _format;
		private SDLImageWrapper _image;

		public SDLHost(int width, int height, int renderWidth, int renderHeight, SDLFormat format)
		{
			_width = width;
			_height = height;
			_renderWidth = renderWidth;
			_renderHeight = renderHeight;
			_format = format;
		}

		public int ImageWidth => _width;
		public int ImageHeight => _height;

		/// <summary>
		/// Attaches the renderer to the hosted window; false while WPF has not built the window.
		/// </summary>
		public bool CreateWindow()
		{
			// Handle stays zero until BuildWindowCore has run, so the caller has to try again
			// later.
			if (Handle == IntPtr.Zero)
				return false;
			_image = new SDLImageWrapper(Handle, _width, _height, _renderWidth, _renderHeight, _format);
			return true;
		}

		public bool WritePixels(int width, int height, byte[] buffer)
		{
			// This is also false before CreateWindow and after the window is destroyed.
			return _image != null && _image.WritePixels(width, height, buffer);
		}

		public void Zoom(Rect area)
		{
			_image?.Zoom((int)area.X, (int)area.Y, (int)area.Width, (int)area.Height);
		}

		public void ResetZoom()
		{
			_image?.ResetZoom();
		}

		protected override HandleRef BuildWindowCore(HandleRef hwndParent)
		{
			// The window takes the render size; the image size goes only to the wrapper.
			IntPtr hwnd = CreateWindowEx(0, "static", "", WS_CHILD | WS_VISIBLE, 0, 0, _renderWidth, _renderHeight, hwndParent.Handle, IntPtr.Zero, IntPtr.Zero, IntPtr.Zero);
			return new HandleRef(this, hwnd);
		}

		protected override void DestroyWindowCore(HandleRef hwnd)
		{
			// Dropping the wrapper first makes WritePixels return false and Zoom do nothing from
			// here on.
			_image?.Dispose();
			_image = null;
			DestroyWindow(hwnd.Handle);
		}

		private const int WS_CHILD = 0x40000000;
		private const int WS_VISIBLE = 0x10000000;

		[DllImport("user32.dll", CharSet = CharSet.Unicode)]
		private static extern IntPtr CreateWindowEx(int exStyle, string className, string windowName, int style, int x, int y, int width, int height, IntPtr parent, IntPtr menu, IntPtr instance, IntPtr param);

		[DllImport("user32.dll")]
		private static extern bool DestroyWindow(IntPtr hwnd);
	}
}
