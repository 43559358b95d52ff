/*
 * Declares a disposable source that post-processors attach to, each one optionally on its own
 * thread.
 */
using System;
using ralvaTra.Patient.Extensions.Data.Processors;

namespace ralvaTra.Signum.Data.Processors
{
	public interface IPushProcessorSource : IDisposable
	{
		void AddPostProcessor(IProcessor processor, bool newThread);
	}
}
