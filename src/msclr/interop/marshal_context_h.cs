/*
 * marshal_context owns a list of objects and, on Dispose, disposes every IDisposable entry in the
 * list. NativeBuffer and HGlobalUnicodeString each own unmanaged memory and free it on either
 * Dispose path. HGlobalUnicodeString copies a managed string into HGlobal memory and writes that
 * pointer into the caller's slot, where it stays usable until disposal.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace msclr.interop
{
    internal class context_node_base
    {
        public context_node_base()
        {
        }

        /// <summary>
        /// This static is shared by all derived types and starts as true.
        /// </summary>
        public static bool _Needs_Context = true;
    }

    internal class marshal_context : IDisposable
    {
        public unsafe marshal_context()
        {
        }

        private unsafe void DisposeCleanUpList()
        {
            IDisposable disposable;
            // Entries are visited from first to last, and entries that are not IDisposable are
            // skipped. The list itself is not cleared.
            foreach (object item in this._clean_up_list)
            {
                disposable = item as IDisposable;
                if (disposable != null)
                {
                    disposable.Dispose();
                }
            }
        }

        protected virtual unsafe void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
        {
            // The finalizer path (disposing false) does nothing, because the list entries handle
            // their own finalization.
            if (disposing)
            {
                this.DisposeCleanUpList();
            }
        }

        public unsafe void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// The field is readonly, but the list stays mutable; it is internal so that other types in
        /// the assembly can append to it.
        /// </summary>
        internal readonly LinkedList<object> _clean_up_list = new LinkedList<object>();
    }

    internal class NativeBuffer : context_node_base, IDisposable
    {
        private unsafe void DisposeManaged()
        {
            this.FreeNative();
        }

        private unsafe void FreeNative()
        {
            // A null pointer means there is nothing to free.
            if (this._ptr != null)
            {
                NativeMethods.FreeBuffer(this._ptr);
            }
        }

        protected virtual unsafe void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
        {
            if (disposing)
            {
                this.DisposeManaged();
            }
            else
            {
                // Both branches end in FreeNative, so the native buffer is released whichever way
                // disposal happens.
                this.FreeNative();
            }
        }

        public unsafe void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        private unsafe sbyte* _ptr;
    }

    internal class HGlobalUnicodeString : context_node_base, IDisposable
    {
        public unsafe HGlobalUnicodeString(char** _to_object, string _from_object)
        {
            // The string is allocated as UTF-16 with a terminating null. For example, "abc" takes
            // 8 bytes. A null string yields IntPtr.Zero, so the caller's slot receives null.
            this._ip = Marshal.StringToHGlobalUni(_from_object);
            *_to_object = (char*)this._ip.ToPointer();
        }

        private unsafe void DisposeManaged()
        {
            this.FreeNative();
        }

        private void FreeNative()
        {
            // IntPtr.Zero, as produced for a null source string, is skipped.
            if (this._ip != IntPtr.Zero)
            {
                Marshal.FreeHGlobal(this._ip);
            }
        }

        protected virtual unsafe void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
        {
            if (disposing)
            {
                this.DisposeManaged();
            }
            else
            {
                this.FreeNative();
            }
        }

        public unsafe void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        private IntPtr _ip;
    }
}
