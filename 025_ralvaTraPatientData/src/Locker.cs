/*
 * Holds the monitor of a given object from construction until Dispose, so it fits a using block.
 * onEnter runs after the lock is taken and onDispose before it is released. If onEnter throws, the
 * constructor releases the monitor and rethrows. Dispose releases it even when onDispose throws.
 */
#region Usings ▸

using System;
using System.Threading;

#endregion

namespace ralvaTra.Patient.Data
{
    public class Locker : IDisposable
    {
        private readonly Object _locker;
        private readonly Action _onDispose;

        public Locker(Object locker, Action onEnter, Action onDispose)
        {
            try
            {
                Monitor.Enter(locker);
                _locker = locker;
                _onDispose = onDispose;
                onEnter();
            }
            catch
            {
                // Releases the monitor taken above when onEnter throws, so a failed construction
                // leaves no lock held.
                Monitor.Exit(locker);
                throw;
            }
        }

        public void Dispose()
        {
            try
            {
                _onDispose();
            }
            finally
            {
                // In finally, so an exception from onDispose still lets other threads acquire the
                // lock.
                Monitor.Exit(_locker);
            }
        }
    }
}
