using System;
using System.Threading;

namespace Belravel.Live.Client
{
    /// <summary>
    /// Holds an object's monitor for the length of a using block.
    /// </summary>
    internal sealed class ScopedLock : IDisposable
    {
        private Object m_object;

        public ScopedLock(Object obj)
        {
            m_object = obj;
            Monitor.Enter(m_object);
        }

        public void Dispose()
        {
            Monitor.Exit(m_object);
        }
    }
}
