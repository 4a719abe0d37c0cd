/*
 * Exposes one field of a typed item's composite type, pairing the type field's metadata with the
 * item that owns it. The generic receive and send methods first require T to equal the field
 * primitive's CLR type exactly. They then pass boxed values to the untyped Receive, ReceiveArray,
 * Send and SendArray counterparts. The indexer hands out per-element entries for array fields.
 */
using System;

namespace Belravel.Live.Client.Typed
{
	internal partial class LiveTypedItemField : ILiveTypedItemField
	{
		private LiveTypedItem m_parentItem;
		private LiveTypeField m_typeField;

		public LiveTypedItemField (LiveTypedItem parentItem, LiveTypeField typeField)
		{
			m_parentItem = parentItem;
			m_typeField = typeField;
		}

		#region ILiveTypedItemField

		public virtual ILivePrimitiveType Primitive
		{
			get
			{
				return m_typeField.Primitive;
			}
		}

		public virtual int ArrayCount
		{
			get
			{
				return m_typeField.ArrayCount;
			}
		}

		public virtual string Name
		{
			get
			{
				return m_typeField.Name;
			}
		}

		public virtual ILiveTypedItemArrayFieldEntry this[int i]
		{
			get
			{
				// Valid indices run from 0 to ArrayCount - 1; with ArrayCount 4, index 4 throws.
				if (i < 0 || i >= m_typeField.ArrayCount)
				{
					throw new LiveTypedException ("Invalid field array index.");
				}
				return new LiveTypedItemArrayFieldEntry (this, i);
			}
		}

		public virtual T ReceiveAs<T> ()
			where T : struct
		{
			// Equality is exact: a long T for an int field throws even though the value would fit.
			if (typeof (T) != m_typeField.Primitive.GetClrType ())
			{
				throw new LiveTypedException ("Type of field does not match generic type.");
			}

			return (T)Receive ();
		}

		public virtual T[] ReceiveArrayAs<T> ()
			where T : struct
		{
			if (typeof (T) != m_typeField.Primitive.GetClrType ())
			{
				throw new LiveTypedException ("Type of field does not match generic type.");
			}

			// Each element is unboxed through the object-to-T Convert overload, selected by the
			// Converter delegate type.
			return Array.ConvertAll<object, T> (ReceiveArray (), Convert<T>);
		}

		public virtual void Send<T> (T source, bool dirtyOnServer)
			where T : struct
		{
			if (typeof (T) != m_typeField.Primitive.GetClrType ())
			{
				throw new LiveTypedException ("Type of field does not match generic type.");
			}
			Send ((object)source, dirtyOnServer);
		}

		public virtual void SendArray<T> (T[] source, bool dirtyOnServer)
			where T : struct
		{
			if (typeof (T) != m_typeField.Primitive.GetClrType ())
			{
				throw new LiveTypedException ("Type of field does not match generic type.");
			}

			// Boxes each element into an object array for the untyped SendArray.
			SendArray (Array.ConvertAll<T, object> (source, Convert<T>), dirtyOnServer);
		}

		public virtual ILiveTypedItem ParentItem
		{
			get
			{
				return m_parentItem;
			}
		}

		public virtual ILiveTypeField TypeField
		{
			get
			{
				return m_typeField;
			}
		}

		#endregion

		#region Utility

		/// <summary>
		/// The two overloads differ only in direction, boxing or unboxing; Array.ConvertAll picks
		/// one by the delegate type it needs.
		/// </summary>
		private static object Convert<T> (T t)
			where T : struct
		{
			return (object)t;
		}

		private static T Convert<T> (object o)
			where T : struct
		{
			return (T)o;
		}
		#endregion
	}
}
