/*
 * Collects cleanup handlers in a process-wide stack and runs them when the current application
 * domain unloads or the process exits. Registration and execution share one static lock, so no
 * handler can be pushed while the stack is being walked.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Runtime;
using System.Runtime.CompilerServices;
using System.Runtime.ConstrainedExecution;
using System.Runtime.Versioning;
using System.Security;
using Microsoft.VisualC;
using System.Threading;

namespace c
{
	#region ModuleUninitializer
	internal class ModuleUninitializer : Stack
	{
		static private object @lock = new object();
		internal static ModuleUninitializer _ModuleUninitializer = new ModuleUninitializer();

		[SecuritySafeCritical()]
		internal void AddHandler(EventHandler handler)
		{
			bool lockTaken = false;
			RuntimeHelpers.PrepareConstrainedRegions();
			try
			{
				RuntimeHelpers.PrepareConstrainedRegions();
				// lockTaken tells the finally block whether Enter succeeded, so Exit is called
				// only when the lock is actually held.
				Monitor.Enter(@lock, ref lockTaken);
				// Prepares the handler in advance so that it can run inside the constrained unload
				// path.
				RuntimeHelpers.PrepareDelegate(handler);
				this.Push(handler);
			}
			finally
			{
				if (lockTaken)
					Monitor.Exit(@lock);
			}
		}

		[SecuritySafeCritical()]
		private ModuleUninitializer()
		{
			EventHandler domainUnload = new EventHandler(SingletonDomainUnload);
			AppDomain.CurrentDomain.DomainUnload += domainUnload;
			AppDomain.CurrentDomain.ProcessExit += domainUnload;
		}

		[SecurityCritical()]
		[PrePrepareMethod()]
		private void SingletonDomainUnload(Object source, EventArgs arguments)
		{
			bool lockTaken = false;
			RuntimeHelpers.PrepareConstrainedRegions();
			try
			{
				RuntimeHelpers.PrepareConstrainedRegions();
				Monitor.Enter(@lock, ref lockTaken);
				// A Stack enumerates newest first, so handlers registered as A then B run as B,
				// then A. A handler that throws stops the remaining handlers.
				foreach (EventHandler handler in this)
				{
					handler(source, arguments);
				}
			}
			finally
			{
				if (lockTaken)
					Monitor.Exit(@lock);
			}
			return;
		}
	}
	#endregion
}
