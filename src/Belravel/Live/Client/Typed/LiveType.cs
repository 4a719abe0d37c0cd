/*
 * Describes LiveObjects types on the client: a base type with handle, name and byte size; a
 * composite type with a read-only list of fields; and a primitive type tied to one CLR type that
 * converts values to and from raw bytes. LiveTypeField fills its name, primitive and array count
 * from native queries when constructed, resolving the primitive through
 * LiveTypedItem.GetTypeFromHandle. LivePrimitiveTypes holds one shared instance for each of the
 * twelve primitives, each pairing a fixed handle with a CLR type. Serialize and Deserialize both
 * switch on the TypeCode of that CLR type and work at a caller-given offset.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Belravel.Live.Client;
using System.Collections.ObjectModel;

namespace Belravel.Live.Client.Typed
{
    /// <summary>
    /// Represents a LiveObjects type.
    /// </summary>
    partial class LiveType : ILiveType
    {
        private UInt32 m_handle;
        public virtual UInt32 Handle
        {
            get { return m_handle; }
        }
        private String m_name;
        public virtual String Name
        {
            get { return m_name; }
        }
        /// <summary>
        /// Byte size of one value; the converter sizes the buffer for a primitive item from this
        /// before calling Serialize.
        /// </summary>
        private int m_size;
        public virtual int Size
        {
            get { return m_size; }
        }
    }

    /// <summary>
    /// Represents a LiveObjects composite type.
    /// </summary>
    partial class LiveCompositeType : LiveType
    {
        public ReadOnlyCollection<LiveTypeField> Fields
        {
            get { return m_fields; }
        }
        /// <summary>
        /// GetProperties uses its Count to size the descriptor array for a composite item.
        /// </summary>
        private ReadOnlyCollection<LiveTypeField> m_fields;
    }

    /// <summary>
    /// Represents a field of a LiveObjects composite type.
    /// </summary>
    class LiveTypeField : ILiveTypeField
    {
        private UInt32 m_handle;
        public virtual UInt32 Handle
        {
            get { return m_handle; }
        }
        private LivePrimitiveType m_primitive;
        public virtual ILivePrimitiveType Primitive
        {
            get { return m_primitive; }
        }
        /// <summary>
        /// Number of Primitive elements in the field; the converter treats a count of 1 as a
        /// scalar.
        /// </summary>
        private int m_arrayCount;
        public virtual int ArrayCount
        {
            get { return m_arrayCount; }
        }
        private String m_name;
        public virtual String Name
        {
            get { return m_name; }
        }

        internal unsafe LiveTypeField(UInt32 handle)
        {
            UInt32 length, primitive, arrayCount;
            m_handle = handle;
            NativeMethods.ThrowForResult(NativeMethods.liveClientGetFieldNameLength(handle, &length));
            // One byte beyond the reported length is reserved for the terminating zero that new
            // String(sbyte*) scans for, so a reported length of 5 gives a 6-byte stack buffer
            // passed with size 6.
            sbyte* name = stackalloc sbyte[(int)length + 1];
            NativeMethods.ThrowForResult(NativeMethods.liveClientGetFieldName(handle, name, length + 1, null));
            m_name = new String(name);
            NativeMethods.ThrowForResult(NativeMethods.liveClientGetFieldPrimitive(handle, &primitive));
            // The cast throws InvalidCastException if the resolved type is not a
            // LivePrimitiveType.
            m_primitive = (LivePrimitiveType)LiveTypedItem.GetTypeFromHandle(primitive);
            NativeMethods.ThrowForResult(NativeMethods.liveClientGetFieldArrayCount(handle, &arrayCount));
            m_arrayCount = (int)arrayCount;
        }
    }

    /// <summary>
    /// Represents a LiveObjects primitive type.
    /// </summary>
    class LivePrimitiveType : LiveType, ILivePrimitiveType
    {
        private Type m_clrType;

        public virtual Type GetClrType()
        {
            return m_clrType;
        }

        /// <summary>
        /// Reads one value at offset and returns it boxed, or null for a type code not listed.
        /// Multi-byte values go through BitConverter and follow the machine's byte order: bytes 01
        /// 00 00 00 read as Int32 1 on a little-endian machine.
        /// </summary>
        public virtual object Deserialize(byte[] data, int offset)
        {
            switch (Type.GetTypeCode(m_clrType)) {
            // A Bool spans four bytes and is true if any of them is nonzero, so 00 00 00 02 reads
            // as true.
            case TypeCode.Boolean: {
                for (int i = 0; i < 4; ++i)
                {
                    if (data[offset + i] != 0) return true;
                }
                return false;
            }
            case TypeCode.Char: {
                // A Char comes from a single byte, widened without sign extension, so 0x41 yields
                // 'A'.
                return (Char)data[offset];
            }
            case TypeCode.SByte: {
                // unchecked reinterprets the byte, so 0xFF becomes -1.
                return unchecked((sbyte)data[offset]);
            }
            case TypeCode.Byte: {
                return data[offset];
            }
            case TypeCode.Int16: {
                return BitConverter.ToInt16(data, offset);
            }
            case TypeCode.UInt16: {
                return BitConverter.ToUInt16(data, offset);
            }
            case TypeCode.Int32: {
                return BitConverter.ToInt32(data, offset);
            }
            case TypeCode.UInt32: {
                return BitConverter.ToUInt32(data, offset);
            }
            case TypeCode.Int64: {
                return BitConverter.ToInt64(data, offset);
            }
            case TypeCode.UInt64: {
                return BitConverter.ToUInt64(data, offset);
            }
            case TypeCode.Single: {
                return BitConverter.ToSingle(data, offset);
            }
            case TypeCode.Double: {
                return BitConverter.ToDouble(data, offset);
            }
            default: {
                return null;
            }
            }
        }

        /// <summary>
        /// Writes o at offset in the layout Deserialize reads. o must box exactly the CLR type,
        /// because an unboxing cast such as (Int16)o throws InvalidCastException for a boxed Int32.
        /// Type codes outside the switch write nothing.
        /// </summary>
        public virtual void Serialize(object o, byte[] data, int offset)
        {
            switch (Type.GetTypeCode(m_clrType)) {
            case TypeCode.Boolean: {
                // The first three bytes are zeroed and the flag goes in the fourth, so true is
                // written as 00 00 00 01, which Deserialize reads back as true.
                for (int i = 0; i < 4-1; i++)
                {
                    data[offset + i] = 0;
                }
                if ((bool)o)
                    data[offset + 4 - 1] = 1;
                else
                    data[offset + 4 - 1] = 0;

                break;
            }
            case TypeCode.Char: {
                // Only the first of the two bytes BitConverter produces is kept, matching the
                // one-byte read in Deserialize; on a little-endian machine this is the low byte,
                // so 'A' stores 0x41.
                data[offset] = BitConverter.GetBytes((Char)o)[0];
                break;
            }
            case TypeCode.SByte: {
                // The value is unboxed as sbyte and then reinterpreted, so -1 is stored as 0xFF.
                data[offset] = (byte)(sbyte)o;
                break;
            }
            case TypeCode.Byte: {
                data[offset] = (byte)o;
                break;
            }
            case TypeCode.Int16: {
                // CopyTo writes the full width of the type from offset onward and throws if data
                // lacks room.
                BitConverter.GetBytes((Int16)o).CopyTo (data, offset);
                break;
            }
            case TypeCode.UInt16: {
                BitConverter.GetBytes((UInt16)o).CopyTo (data, offset);
                break;
            }
            case TypeCode.Int32: {
                BitConverter.GetBytes((Int32)o).CopyTo (data, offset);
                break;
            }
            case TypeCode.UInt32: {
                BitConverter.GetBytes((UInt32)o).CopyTo (data, offset);
                break;
            }
            case TypeCode.Int64: {
                BitConverter.GetBytes((Int64)o).CopyTo (data, offset);
                break;
            }
            case TypeCode.UInt64: {
                BitConverter.GetBytes((UInt64)o).CopyTo (data, offset);
                break;
            }
            case TypeCode.Single: {
                BitConverter.GetBytes((Single)o).CopyTo (data, offset);
                break;
            }
            case TypeCode.Double: {
                BitConverter.GetBytes((Double)o).CopyTo (data, offset);
                break;
            }
            }
        }

        internal LivePrimitiveType(UInt32 handle, Type clrType)
            : base(handle)
        {
            m_clrType = clrType;
        }
    }



    /// <summary>
    /// Provides common access to LiveObjects primitive types.
    /// </summary>
    class LivePrimitiveTypes : ILivePrimitiveTypes
    {
        /// <summary>
        /// One shared instance per primitive, created in the static initializer. The converter
        /// compares a field's Primitive with these by reference, for example with s_Char to choose
        /// string handling.
        /// </summary>
        public static readonly LivePrimitiveType s_Bool = new LivePrimitiveType(1, typeof(Boolean));
        public static readonly LivePrimitiveType s_Char = new LivePrimitiveType(2, typeof(Char));
        public static readonly LivePrimitiveType s_Int8 = new LivePrimitiveType(3, typeof(SByte));
        public static readonly LivePrimitiveType s_UInt8 = new LivePrimitiveType(4, typeof(Byte));
        public static readonly LivePrimitiveType s_Int16 = new LivePrimitiveType(5, typeof(Int16));
        public static readonly LivePrimitiveType s_UInt16 = new LivePrimitiveType(6, typeof(UInt16));
        public static readonly LivePrimitiveType s_Int32 = new LivePrimitiveType(7, typeof(Int32));
        public static readonly LivePrimitiveType s_UInt32 = new LivePrimitiveType(8, typeof(UInt32));
        public static readonly LivePrimitiveType s_Int64 = new LivePrimitiveType(9, typeof(Int64));
        public static readonly LivePrimitiveType s_UInt64 = new LivePrimitiveType(10, typeof(UInt64));
        public static readonly LivePrimitiveType s_Float = new LivePrimitiveType(11, typeof(Single));
        public static readonly LivePrimitiveType s_Double = new LivePrimitiveType(12, typeof(Double));

        /// <summary>
        /// Each property returns its static instance, so every LivePrimitiveTypes object hands out
        /// the same objects.
        /// </summary>
        public virtual ILivePrimitiveType Bool
        {
            get { return s_Bool; }
        }
        public virtual ILivePrimitiveType Char
        {
            get { return s_Char; }
        }
        public virtual ILivePrimitiveType Int8
        {
            get { return s_Int8; }
        }
        public virtual ILivePrimitiveType UInt8
        {
            get { return s_UInt8; }
        }
        public virtual ILivePrimitiveType Int16
        {
            get { return s_Int16; }
        }
        public virtual ILivePrimitiveType UInt16
        {
            get { return s_UInt16; }
        }
        public virtual ILivePrimitiveType Int32
        {
            get { return s_Int32; }
        }
        public virtual ILivePrimitiveType UInt32
        {
            get { return s_UInt32; }
        }
        public virtual ILivePrimitiveType Int64
        {
            get { return s_Int64; }
        }
        public virtual ILivePrimitiveType UInt64
        {
            get { return s_UInt64; }
        }
        public virtual ILivePrimitiveType Float
        {
            get { return s_Float; }
        }
        public virtual ILivePrimitiveType Double
        {
            get { return s_Double; }
        }

    }
}
