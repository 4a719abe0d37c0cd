/*
 * Decorates an item with its type, and moves the typed item's data between the native client and
 * CLR values by name, by offsets or raw, in the packed layout of the type.
 */
namespace Belravel.Live.Client.Typed
{
	using System;
	using System.Reflection;
	using System.Runtime.InteropServices;

	internal partial class LiveTypedItem
	{
		/// <summary>
		/// Decorates a <see cref="ILiveItem"/> with its type.
		/// </summary>
		/// <exception cref="LiveTypedException">The item has no type.</exception>
		public static unsafe ILiveTypedItem Decorate (ILiveItem decoratee)
		{
			uint typeHandle;
			if (!s_initialized)
			{
				NativeMethods.ThrowForResult (NativeMethods.liveClientTypedInitialize ());
				s_initialized = true;
			}

			NativeMethods.ThrowForResult (NativeMethods.liveClientGetItemType (((LiveNode)decoratee).Handle, &typeHandle));
			if (typeHandle == 0)
			{
				throw new LiveTypedException (string.Format ("Item \"{0}\" has no type.", decoratee.Name));
			}
			return new LiveTypedItem (decoratee, typeHandle);
		}

		#region Private Methods

		private void ReceiveByName (object target)
		{
			CopyByName (target, ReceiveTyped (0));
		}

		private void SendByName (object source, bool dirtyOnServer)
		{
			LiveCompositeType compositeType = m_liveType as LiveCompositeType;
			Type clrType = source.GetType ();
			if (compositeType == null || clrType.IsPrimitive)
			{
				throw new LiveTypedException ("Can't resolve by name on a primitive typed item.");
			}

			FieldInfo[] clrFields = GetFieldInfoArray (compositeType, clrType);
			byte[] data = new byte[m_liveType.Size];
			LiveTypeField f = null;
			int offset = 0;
			for (int i = 0; i < clrFields.Length; ++i)
			{
				f = compositeType.Fields[i];
				f.Primitive.Serialize (clrFields[i].GetValue (source), data, offset);
				offset += f.Primitive.Size;
			}
			SendTyped (data, dirtyOnServer);
		}

		private void ReceiveByOffset<T> (out T target)
			where T : struct
		{
			CheckLayout (typeof (T));
			ReceiveRaw<T> (out target);
		}

		private void SendByOffset<T> (ref T source, bool dirtyOnServer)
			where T : struct
		{
			CheckLayout (typeof (T));
			SendRaw (ref source, dirtyOnServer);
		}

		private void ReceiveRaw<T> (out T target)
			where T : struct
		{
			LivePrimitiveType primitive = GetPrimitiveFor (typeof (T));
			byte[] data = ReceiveTyped (Marshal.SizeOf (typeof (T)));
			if (primitive != null)
			{
				target = (T)primitive.Deserialize (data, 0);
				return;
			}

			GCHandle handle = GCHandle.Alloc (data, GCHandleType.Pinned);
			try
			{
				target = (T)Marshal.PtrToStructure (handle.AddrOfPinnedObject (), typeof (T));
			}
			finally
			{
				handle.Free ();
			}
		}

		private void SendRaw<T> (ref T source, bool dirtyOnServer)
			where T : struct
		{
			LivePrimitiveType primitive = GetPrimitiveFor (typeof (T));
			byte[] data = new byte[Math.Max (m_liveType.Size, Marshal.SizeOf (typeof (T)))];
			if (primitive != null)
			{
				primitive.Serialize (source, data, 0);
			}
			else
			{
				GCHandle handle = GCHandle.Alloc (data, GCHandleType.Pinned);
				try
				{
					Marshal.StructureToPtr (source, handle.AddrOfPinnedObject (), false);
				}
				finally
				{
					handle.Free ();
				}
			}
			SendTyped (data, dirtyOnServer);
		}

		/// <summary>
		/// Checks that the CLR type's marshaled layout matches a composite type.
		/// </summary>
		private void CheckLayout (Type clrType)
		{
			LiveCompositeType compositeType = m_liveType as LiveCompositeType;
			if (compositeType != null)
			{
				GetOffsetToFieldInfoMapping (compositeType, clrType);
			}
		}

		/// <summary>
		/// The item's primitive type, which must be held by clrType; null for a composite item.
		/// </summary>
		private LivePrimitiveType GetPrimitiveFor (Type clrType)
		{
			LivePrimitiveType primitive = m_liveType as LivePrimitiveType;
			if (primitive != null && primitive.GetClrType () != clrType)
			{
				throw new LiveTypedException (
					string.Format ("Type mismatch in item \"{0}\"; expected \"{1}\", actually \"{2}\".",
						Name,
						primitive.GetClrType (),
						clrType
					));
			}
			return primitive;
		}

		/// <summary>
		/// Reads the item's data into a buffer of at least length bytes.
		/// </summary>
		private unsafe byte[] ReceiveTyped (int length)
		{
			byte[] data = new byte[Math.Max (length, m_liveType.Size)];
			fixed (byte* p = data)
			{
				NativeMethods.ThrowForResult (NativeMethods.liveClientReceiveTypedItem (Handle, p));
			}
			return data;
		}

		private unsafe void SendTyped (byte[] data, bool dirtyOnServer)
		{
			fixed (byte* p = data)
			{
				NativeMethods.ThrowForResult (NativeMethods.liveClientSendTypedItem (Handle, p, dirtyOnServer ? 1u : 0u));
			}
		}

		private unsafe void WatchCallback (LiveClientWatchTypedItemArgs* args)
		{
			byte[] data = new byte[args->size];
			Marshal.Copy ((IntPtr)args->data, data, 0, data.Length);
			OnTypedItemDirtiedWithData (new LiveTypedItemEventArgs (this, data));
		}

		#endregion
	}
}
