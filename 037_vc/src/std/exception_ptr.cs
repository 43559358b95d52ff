/*
 * Lays out a 16-byte native exception_ptr for managed code and gives it a single static destroy
 * hook.
 */
#pragma warning disable 0105
using System.Diagnostics.CodeAnalysis;
using System.Runtime;
using System.Runtime.CompilerServices;
using System.Runtime.ConstrainedExecution;
using System.Runtime.InteropServices;
using System.Runtime.Versioning;
using System.Security;
using Microsoft.VisualC;

namespace std {
	[NativeCppClass]
	[StructLayout(LayoutKind.Sequential, Size=16)]
	internal struct exception_ptr {
		
		// Fields
		private long data;

		// Methods
		[SpecialName]
		public unsafe static void DestroyExceptionPtr(exception_ptr* nativeThis) {
			// Passes the raw address unchanged to the native destroy routine; the struct itself
			// holds no managed state.
			Module.__ExceptionPtrDestroy((void*)nativeThis);
		}
	}
}
