/*
 * Scoped ownership of native memory handed to unmanaged calls. marshal_context keeps a list of
 * helper objects and disposes each IDisposable in it when the context is disposed.
 * UnicodeStringMarshaler copies a string into HGlobal memory as UTF-16 and writes that address
 * into the caller's char pointer. NativeBuffer frees a native char array through NativeModule.
 * Memory handed out this way lives until the context's Dispose runs, if its helper was added to
 * the list.
 */
using System;
using System.Collections.Generic;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;

namespace msclr
{
	namespace interop
	{
		internal class context_node_base
		{
			public static bool _Needs_Context = true;
		}

		internal class NativeBuffer : context_node_base, IDisposable
		{
			private unsafe sbyte* _ptr;

			private unsafe void Free()
			{
				NativeModule.DeleteArray(this._ptr);
				GC.KeepAlive(this);
			}

			[HandleProcessCorruptedStateExceptions]
			protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
			{
				this.Free();
			}

			public void Dispose()
			{
				this.Dispose(true);
				GC.SuppressFinalize(this);
				GC.KeepAlive(this);
			}
		}

		internal class UnicodeStringMarshaler : context_node_base, IDisposable
		{
			private IntPtr _ip;

			public unsafe UnicodeStringMarshaler(char** _to_object, string _from_object)
			{
				this._ip = Marshal.StringToHGlobalUni(_from_object);
				*(long*)_to_object = (long)this._ip.ToPointer();
				GC.KeepAlive(this);
			}

			private void Release()
			{
				if (this._ip != IntPtr.Zero)
				{
					Marshal.FreeHGlobal(this._ip);
				}
				GC.KeepAlive(this);
			}

			[HandleProcessCorruptedStateExceptions]
			protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
			{
				this.Release();
			}

			public void Dispose()
			{
				this.Dispose(true);
				GC.SuppressFinalize(this);
				GC.KeepAlive(this);
			}
		}

		internal class marshal_context : IDisposable
		{
			internal readonly LinkedList<object> _clean_up_list = new LinkedList<object>();

			private void CleanUp()
			{
				LinkedList<object>.Enumerator enumerator = this._clean_up_list.GetEnumerator();
				// Items are disposed in list order; entries that are not IDisposable are skipped.
				if (enumerator.MoveNext())
				{
					do
					{
						IDisposable disposable = enumerator.Current as IDisposable;
						if (disposable != null)
						{
							disposable.Dispose();
						}
					}
					while (enumerator.MoveNext());
				}
				GC.KeepAlive(this);
			}

			protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
			{
				if (disposing)
				{
					this.CleanUp();
				}
			}

			public void Dispose()
			{
				this.Dispose(true);
				GC.SuppressFinalize(this);
				GC.KeepAlive(this);
			}

			public class ContextToken
			{
			}
		}
	}
}
