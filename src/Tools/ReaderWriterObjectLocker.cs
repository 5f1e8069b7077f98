/*
 * Wraps a ReaderWriterLockSlim so that a lock is taken by a using block and released when the
 * returned object is disposed.
 */
using System;
using System.Threading;

namespace Tools
{
    public class ReaderWriterObjectLocker
    {
        ReaderWriterLockSlim mLock = new ReaderWriterLockSlim();

        public IDisposable ReadLock()
        {
            mLock.EnterReadLock();
            return new Releaser(mLock.ExitReadLock);
        }

        public IDisposable WriteLock()
        {
            mLock.EnterWriteLock();
            return new Releaser(mLock.ExitWriteLock);
        }

        class Releaser : IDisposable
        {
            Action mExit;

            public Releaser(Action exit)
            {
                mExit = exit;
            }

            public void Dispose()
            {
                Interlocked.Exchange(ref mExit, null)?.Invoke();
            }
        }
    }
}
