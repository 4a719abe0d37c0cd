/*
 * Turns .NET event subscriptions on an item into native watches, and copies item data to and from
 * the native client. The first handler added to ItemDirtied or ItemDirtiedWithData registers a
 * native watch with m_watchDelegate while holding the item's lock. WatchCallback later raises the
 * event that matches the watch flag. Send and Receive pin the caller's buffer for the native call,
 * and the whole-item overloads use m_size as the length from offset 0.
 */
using System;
using System.Runtime.InteropServices;
using LiveEventArgs=Belravel.Live.Client.LiveItemEventArgs;
using LiveEventHandler=System.EventHandler<Belravel.Live.Client.LiveItemEventArgs>;

namespace Belravel.Live.Client
{
    internal partial class LiveItem
    {
        private void AddItemDirtied(LiveEventHandler value)
        {
            using (new ScopedLock(this))
            {
                // Only the first subscriber registers the native watch; if that registration
                // throws, the handler is not added.
                if (m_itemDirtied == null)
                {
                    NativeMethods.ThrowForResult(NativeMethods.liveClientWatchItem(Handle, LIVECLIENT_WATCHITEM_FLAG_DATA, m_watchDelegate));
                }
                m_itemDirtied += value;
            }
        }

        private void AddItemDirtiedWithData(LiveEventHandler value)
        {
            using (new ScopedLock(this))
            {
                if (m_itemDirtiedWithData == null)
                {
                    NativeMethods.ThrowForResult(NativeMethods.liveClientWatchItem(Handle, LIVECLIENT_WATCHITEM_FLAG_COPYBUFFER, m_watchDelegate));
                }
                m_itemDirtiedWithData += value;
            }
        }

        private unsafe void WatchCallback(LiveClientWatchItemArgs* args)
        {
            // A data watch raises ItemDirtied with no copy; any other flag is handled as a
            // copy-buffer watch, and its args->size bytes are copied into a managed array first.
            if (args->watchFlag == LIVECLIENT_WATCHITEM_FLAG_DATA)
            {
                OnItemDirtied(new LiveEventArgs(this, null));
                return;
            }
            byte[] data = new byte[args->size];
            Marshal.Copy((IntPtr)args->data, data, 0, data.Length);
            OnItemDirtiedWithData(new LiveEventArgs(this, data));
        }

        /// <summary>
        /// Write size bytes of buffer to the item, starting at serverOffset.
        /// </summary>
        public virtual unsafe void Send(int serverOffset, byte[] buffer, int size, Boolean dirtyOnServer)
        {
            ValidateSendReceiveArgs(serverOffset, buffer, size);
            // Pinning keeps the buffer from moving while native code reads it; offset and size are
            // passed as unsigned 32-bit values.
            fixed (byte* data = buffer)
            {
                NativeMethods.ThrowForResult(NativeMethods.liveClientSendData(Handle, (UInt32)serverOffset, data, (UInt32)size, dirtyOnServer ? 1u : 0u));
            }
        }

        /// <summary>
        /// Write the whole item from buffer.
        /// </summary>
        public virtual void Send(byte[] buffer, Boolean dirtyOnServer)
        {
            Send(0, buffer, m_size, dirtyOnServer);
        }

        /// <summary>
        /// Read size bytes of the item, starting at serverOffset, into buffer.
        /// </summary>
        public virtual unsafe void Receive(int serverOffset, byte[] buffer, int size)
        {
            ValidateSendReceiveArgs(serverOffset, buffer, size);
            fixed (byte* data = buffer)
            {
                NativeMethods.ThrowForResult(NativeMethods.liveClientReceiveData(Handle, (UInt32)serverOffset, data, (UInt32)size));
            }
        }

        /// <summary>
        /// Read the whole item.
        /// </summary>
        public virtual byte[] Receive()
        {
            // For a 16-byte item this allocates and fills a 16-byte array.
            byte[] buffer = new byte[m_size];
            Receive(0, buffer, m_size);
            return buffer;
        }
    }
}
