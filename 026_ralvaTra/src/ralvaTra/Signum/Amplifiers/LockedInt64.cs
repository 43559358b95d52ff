/*
 * Wraps a single long behind a ReaderWriterLockSlim so several threads can read it at once while
 * writes are exclusive. Add and subtract change the value and return it under one write lock, so
 * the read-modify-write cannot interleave with another update and the result is the value right
 * after this change. Dispose releases the lock, after which no accessor can be used.
 */
using log4net;
using System;
using System.Threading;

namespace ralvaTra.Signum.Amplifiers
{
    public class LockedInt64 : IDisposable
    {
        /// <summary>
        /// Starts at 0, since nothing initialises it.
        /// </summary>
        protected long _value;
        protected ReaderWriterLockSlim _lock = new ReaderWriterLockSlim();
        protected static log4net.ILog _logger = LogManager.GetLogger(typeof(LockedInt64));

        public long LockReadAndGet()
        {
            _lock.EnterReadLock();
            try
            {
                return _value;
            }
            finally
            {
                _lock.ExitReadLock();
            }
        }

        public void LockWriteAndSet(long newValue)
        {
            _lock.EnterWriteLock();
            try
            {
                _value = newValue;
            }
            finally
            {
                _lock.ExitWriteLock();
            }
        }

        public long LockWriteAndAdd(long addValue)
        {
            _lock.EnterWriteLock();
            try
            {
                _value += addValue;
                return _value;
            }
            finally
            {
                _lock.ExitWriteLock();
            }
        }

        public long LockWriteAndSubtract(long subValue)
        {
            _lock.EnterWriteLock();
            try
            {
                _value -= subValue;
                return _value;
            }
            finally
            {
                _lock.ExitWriteLock();
            }
        }

        public void Dispose()
        {
            try
            {
                _lock.Dispose();
            }
            catch (Exception e)
            {
                _logger.Error(e);
            }
        }
    }
}
