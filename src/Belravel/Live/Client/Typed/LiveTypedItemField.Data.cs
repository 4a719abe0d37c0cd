/*
 * The untyped reads and writes of a typed item's field: a value is the field's first element, an
 * array all of its elements, and a char array a NUL-padded string.
 */
using System;
using System.Text;

namespace Belravel.Live.Client.Typed
{
	internal partial class LiveTypedItemField
	{
		/// <summary>
		/// Pins a buffer of exactly Primitive.Size bytes so the native call can write one element,
		/// then deserializes from offset 0. A nonzero status throws before any deserialization.
		/// </summary>
		public virtual unsafe object Receive ()
		{
			byte[] data = new byte[Primitive.Size];
			fixed (byte* p = data)
			{
				NativeMethods.ThrowForResult (NativeMethods.liveClientReceiveTypedItemField (m_parentItem.Handle, m_typeField.Handle, p));
			}
			return Primitive.Deserialize (data, 0);
		}

		public virtual unsafe object[] ReceiveArray ()
		{
			int size = Primitive.Size;
			// One call fetches the whole array from index 0, so the buffer holds ArrayCount
			// elements back to back. With a 4-byte primitive and ArrayCount 3 that is 12 bytes,
			// read at offsets 0, 4 and 8.
			byte[] data = new byte[size * ArrayCount];
			fixed (byte* p = data)
			{
				NativeMethods.ThrowForResult (NativeMethods.liveClientReceiveTypedItemArrayField (m_parentItem.Handle, m_typeField.Handle, 0, (uint)ArrayCount, p));
			}

			object[] values = new object[ArrayCount];
			for (int i = 0; i < values.Length; ++i)
			{
				values[i] = Primitive.Deserialize (data, i * size);
			}
			return values;
		}

		public virtual string ReceiveString ()
		{
			StringBuilder builder = new StringBuilder ();
			// Each element is unboxed as char, which fails with InvalidCastException unless the
			// field's elements deserialize to char. A buffer with no NUL yields all ArrayCount
			// chars.
			foreach (object c in ReceiveArray ())
			{
				if ((char)c == '\0')
				{
					break;
				}
				builder.Append ((char)c);
			}
			return builder.ToString ();
		}

		public virtual unsafe void Send (object source, bool dirtyOnServer)
		{
			byte[] data = new byte[Primitive.Size];
			Primitive.Serialize (source, data, 0);
			fixed (byte* p = data)
			{
				NativeMethods.ThrowForResult (NativeMethods.liveClientSendTypedItemField (m_parentItem.Handle, m_typeField.Handle, p, dirtyOnServer ? 1u : 0u));
			}
		}

		public virtual unsafe void SendArray (object[] source, bool dirtyOnServer)
		{
			int size = Primitive.Size;
			byte[] data = new byte[size * source.Length];
			for (int i = 0; i < source.Length; ++i)
			{
				Primitive.Serialize (source[i], data, i * size);
			}
			fixed (byte* p = data)
			{
				NativeMethods.ThrowForResult (NativeMethods.liveClientSendTypedItemArrayField (m_parentItem.Handle, m_typeField.Handle, 0, (uint)source.Length, p, dirtyOnServer ? 1u : 0u));
			}
		}

		public virtual void SendString (string source, bool dirtyOnServer)
		{
			// For ArrayCount 8 and "abc" the array is a, b, c and five NULs, so a shorter string
			// also clears the rest of the field.
			object[] chars = new object[Math.Max (ArrayCount, source.Length)];
			for (int i = 0; i < chars.Length; ++i)
			{
				chars[i] = i < source.Length ? source[i] : '\0';
			}
			SendArray (chars, dirtyOnServer);
		}
	}
}
