/*
 * Wraps a native watched item of fixed byte size and exposes two change notifications, one plain
 * and one carrying data, as .NET events. Subscribing is handed to AddItemDirtied and
 * AddItemDirtiedWithData. Unsubscribing runs under a ScopedLock, and when an event loses its last
 * handler the native watch is dropped with that event's flag. The constructor roots a
 * WatchDelegate bound to WatchCallback in a GCHandle, and that handle doubles as the validity
 * marker that Cleanup clears.
 */
using System;
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;
using LiveEventArgs=Belravel.Live.Client.LiveItemEventArgs;
using LiveEventHandler=System.EventHandler<Belravel.Live.Client.LiveItemEventArgs>;

namespace Belravel.Live.Client
{
    internal partial class LiveItem : LiveNode, ILiveItem
    {
        /// <summary>
        /// Passed to liveClientUnwatchItem when ItemDirtied loses its last handler; FLAG_COPYBUFFER
        /// plays the same role for ItemDirtiedWithData.
        /// </summary>
        private const UInt32 LIVECLIENT_WATCHITEM_FLAG_DATA = 0x10000;
        private const UInt32 LIVECLIENT_WATCHITEM_FLAG_COPYBUFFER = 0x20000;

        private int m_size;
        private LiveEventHandler m_itemDirtied;
        private LiveEventHandler m_itemDirtiedWithData;
        private WatchDelegate m_watchDelegate;
        private GCHandle m_watchDelegateHandle;

        internal unsafe LiveItem(UInt32 handle, LiveConnection owner, String name, int size)
            : base(handle, owner, name)
        {
            m_size = size;
            m_watchDelegate = new WatchDelegate(this.WatchCallback);
            m_watchDelegateHandle = GCHandle.Alloc(m_watchDelegate);
        }

        public virtual event LiveEventHandler ItemDirtied {
            add
            {
                AddItemDirtied(value);
            }
            remove
            {
                // The lock covers both the removal and the empty check, so they happen as one step
                // for any other code taking the same lock.
                using (new ScopedLock(this))
                {
                    m_itemDirtied -= value;

                    // The check runs after every remove, so removing from an already empty list
                    // also calls liveClientUnwatchItem again.
                    if (m_itemDirtied == null)
                    {
                        NativeMethods.ThrowForResult(NativeMethods.liveClientUnwatchItem(Handle, LIVECLIENT_WATCHITEM_FLAG_DATA));
                    }
                }
            }
        }
        [SpecialNameAttribute()]
        public virtual void raise_ItemDirtied(Object sender, LiveEventArgs e)
        {
            // The field is copied to a local so that a handler removed on another thread between
            // the null check and the call cannot cause a null dereference.
            LiveEventHandler handler = m_itemDirtied;
            if (handler != null)
            {
                handler(sender, e);
            }
        }

        public virtual event LiveEventHandler ItemDirtiedWithData {
            add
            {
                AddItemDirtiedWithData(value);
            }
            remove
            {
                using (new ScopedLock(this))
                {
                    m_itemDirtiedWithData -= value;

                    if (m_itemDirtiedWithData == null)
                    {
                        NativeMethods.ThrowForResult(NativeMethods.liveClientUnwatchItem(Handle, LIVECLIENT_WATCHITEM_FLAG_COPYBUFFER));
                    }
                }
            }
        }
        [SpecialNameAttribute()]
        public virtual void raise_ItemDirtiedWithData(Object sender, LiveEventArgs e)
        {
            LiveEventHandler handler = m_itemDirtiedWithData;
            if (handler != null)
            {
                handler(sender, e);
            }
        }

        public virtual Int32 Size
        {
            get { return m_size; }
        }

        public override Boolean IsValid
        {
            get { return m_watchDelegateHandle.IsAllocated; }
        }

        protected virtual void OnItemDirtied(LiveItemEventArgs e)
        {
            raise_ItemDirtied(this, e);
        }

        protected virtual void OnItemDirtiedWithData(LiveItemEventArgs e)
        {
            raise_ItemDirtiedWithData(this, e);
        }

        private void FinalizeItem()
        {
            Cleanup();
        }

        internal override void Cleanup()
        {
            m_itemDirtied = null;
            m_itemDirtiedWithData = null;
            m_watchDelegate = null;
            // The IsAllocated guard lets Cleanup run more than once, because GCHandle.Free on an
            // unallocated handle throws InvalidOperationException; after the first run IsValid
            // reports false.
            if (m_watchDelegateHandle.IsAllocated)
            {
                m_watchDelegateHandle.Free();
            }
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Checks only the shape of the arguments. For example, size 8 with a 4-byte buffer throws
        /// for size, while size 0 with an empty buffer passes. serverOffset is never compared with
        /// Size.
        /// </summary>
        private void ValidateSendReceiveArgs(int serverOffset, byte[] buffer, int size)
        {
            if (serverOffset < 0)
            {
                throw new ArgumentOutOfRangeException("serverOffset", "\"serverOffset\" argument must be greater than or equal to zero.");
            }
            if (buffer == null)
            {
                throw new ArgumentNullException("buffer", "\"buffer\" argument must not be null.");
            }
            if (size < 0)
            {
                throw new ArgumentOutOfRangeException("size", "\"size\" argument must be greater than or equal to zero.");
            }
            if (size > buffer.Length)
            {
                throw new ArgumentOutOfRangeException("size", "\"size\" argument must be less than or equal to the buffer's length.");
            }
        }

        protected virtual void Dispose(bool disposing)
        {
            // Only the disposing == false path does work, releasing through FinalizeItem and
            // Cleanup; disposing == true returns without touching any state.
            if (!disposing)
            {
                FinalizeItem();
            }
        }

        private unsafe delegate void WatchDelegate(LiveClientWatchItemArgs* args);
    }
}
