/*
 * Builds the managed description of a native type. The base constructor reads the handle's name
 * and size, then the composite constructor reads each field handle by index.
 */
using System;
using System.Collections.Generic;

namespace Belravel.Live.Client.Typed
{
    partial class LiveType
    {
        /// <summary>
        /// Read the type's name and size from the native client.
        /// </summary>
        internal unsafe LiveType(UInt32 handle)
        {
            UInt32 length, size;
            m_handle = handle;
            NativeMethods.ThrowForResult(NativeMethods.liveClientGetTypeNameLength(handle, &length));
            // The extra byte holds the terminating NUL that new String(sbyte*) stops at; a name
            // length of 6 gives a 7-byte buffer and a capacity of 7.
            sbyte* name = stackalloc sbyte[(int)length + 1];
            NativeMethods.ThrowForResult(NativeMethods.liveClientGetTypeName(handle, name, length + 1, null));
            m_name = new String(name);
            NativeMethods.ThrowForResult(NativeMethods.liveClientGetTypeSize(handle, &size));
            m_size = (int)size;
        }
    }

    partial class LiveCompositeType
    {
        /// <summary>
        /// Read the type and its fields, in order, from the native client.
        /// </summary>
        internal unsafe LiveCompositeType(UInt32 handle)
            : base(handle)
        {
            UInt32 count, field;
            NativeMethods.ThrowForResult(NativeMethods.liveClientGetTypeFieldCount(handle, &count));
            List<LiveTypeField> fields = new List<LiveTypeField>((int)count);
            // Fields are read by index from 0 to count-1, so the read-only list keeps the native
            // field order.
            for (UInt32 i = 0; i < count; ++i)
            {
                NativeMethods.ThrowForResult(NativeMethods.liveClientGetTypeField(handle, i, &field));
                fields.Add(new LiveTypeField(field));
            }
            m_fields = fields.AsReadOnly();
        }
    }
}
