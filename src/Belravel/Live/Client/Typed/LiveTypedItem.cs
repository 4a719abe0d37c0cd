/*
 * Wraps a live item with its type description and moves its data between that item and CLR values,
 * mapping fields in one of three ways: by name through reflection, by marshaled offset, or as raw
 * bytes. The constructor turns a type handle into a shared primitive type or a cached composite
 * type. For composites it also builds one field wrapper per type field, in order. Subscribing to
 * the dirtied-with-data event registers a native watch that calls back through a delegate kept
 * alive by a GC handle, and removing the last handler unwatches. Cleanup frees that handle, and
 * the finalizer path reaches it through Dispose(false).
 */
namespace Belravel.Live.Client.Typed
{
	using System;
	using System.Collections.Generic;
	using System.ComponentModel;
	using System.Reflection;
	using System.Runtime.InteropServices;
	
	/// <summary>
	/// An ILiveTypedItem decorator.
	/// </summary>
	[TypeConverter (typeof (LiveTypedItemConverter))]
	internal partial class LiveTypedItem : LiveItemDecorator, ILiveTypedItem
	{
		/// <summary>
		/// Shared by all items and guarded by locking on the dictionary itself; it holds one
		/// composite type object per handle, so items of the same type share their field metadata.
		/// </summary>
		private static Dictionary<uint, LiveCompositeType> s_compositeTypeCache = new Dictionary<uint, LiveCompositeType>();
		private static bool s_initialized;

		private LiveType								m_liveType;
		private LiveTypedItemFieldCollection			m_fields;

		private EventHandler<LiveTypedItemEventArgs>	m_typedItemDirtiedWithData;

		/// <summary>
		/// This delegate is passed to native code; the GC handle below keeps it from being
		/// collected while native code may still call it.
		/// </summary>
		private WatchDelegate							m_watchDelegate;
		private GCHandle								m_watchDelegateHandle;

		#region Native

		private unsafe delegate void WatchDelegate (LiveClientWatchTypedItemArgs* args);

		#endregion

		#region Static

		#region Public

		/// <summary>
		/// Attemps to decorate a <see cref="ILiveItem"/>.
		/// </summary>
		/// <param name="decoratee">The item to decorate.</param>
		/// <param name="typedItem">The decorated item.</param>
		/// <returns><c>true</c> if the item was successfully decorated.</returns>
		public static bool TryDecorate (ILiveItem decoratee, out ILiveTypedItem typedItem)
		{
			// Only LiveTypedException turns into false; any other exception from decorating
			// propagates to the caller.
			try
			{
				typedItem = Decorate (decoratee);
			}
			catch (LiveTypedException)
			{
				typedItem = null;
				return false;
			}

			return true;
		}

		#endregion

		#endregion

		#region Construct

		public unsafe LiveTypedItem (ILiveItem decoratee, uint typeHandle)
			: base (decoratee)
		{
			m_watchDelegate = new WatchDelegate (WatchCallback);
			// A normal GC handle roots the delegate so native watch callbacks stay valid until
			// Cleanup frees it.
			m_watchDelegateHandle = GCHandle.Alloc (m_watchDelegate);

			// Yank the type down from the client
			m_liveType = GetTypeFromHandle (typeHandle);

			// Create field objects
			LiveCompositeType compositeType = m_liveType as LiveCompositeType;
			// Primitive types have no fields, so m_fields stays null and Fields returns null for
			// them.
			if (compositeType == null)
			{
				return;
			}
			
			List<ILiveTypedItemField> fields = new List<ILiveTypedItemField> (compositeType.Fields.Count);
			// Wrappers are built in type-field order, so Fields[i] always matches
			// compositeType.Fields[i].
			foreach (LiveTypeField field in compositeType.Fields)
			{
				fields.Add(new LiveTypedItemField(this, field));
			}
			m_fields = new LiveTypedItemFieldCollection (this, fields);
		}
		
		#endregion
		
		#region ILiveTypedItem

		public virtual Belravel.Live.Client.Typed.ILiveType GetLiveType ()
		{
			return m_liveType;
		}

		public virtual ILiveTypedItemFieldCollection Fields
		{
			get
			{
				return m_fields;
			}
		}

		public virtual void ReceiveInto<T> (out T target, ResolveMethod resolveMethod)
			where T : struct
		{
			object o = null;
			
			switch (resolveMethod)
			{
				case ResolveMethod.Auto:
				{
					// The struct is boxed once so reflection writes land in the box; setting
					// fields on an unboxed struct would change only a copy. Unboxing afterwards
					// copies the filled values back into target.
					target = default (T);
					o = target;
					ReceiveByName (o);
					target = (T) o;
				}
				break;

				case ResolveMethod.Offsets:
				{
					ReceiveByOffset<T> (out target);
				}
				break;

				default:
				{
					ReceiveRaw<T> (out target);
				}
				break;
			}
		}

		public virtual void ReceiveInto<T> (out T target)
			where T : struct
		{
			// Primitives have no named fields to match, so they go by offsets; every other struct
			// goes by name.
			if (typeof (T).IsPrimitive)
			{
				ReceiveInto (out target, ResolveMethod.Offsets);
			}
			else
			{
				ReceiveInto (out target, ResolveMethod.Auto);
			}
		}

		public virtual void ReceiveInto<T> (T target)
			where T : class
		{
			if (target == null)
			{
				throw new ArgumentNullException ("target");
			}
			ReceiveByName (target);
		}

		public virtual void SendFrom<T> (ref T source, ResolveMethod resolveMethod, bool dirtyOnServer)
			where T : struct
		{
			switch (resolveMethod)
			{
				case ResolveMethod.Auto:
				{
					SendByName (source, dirtyOnServer);
				}
				break;

				case ResolveMethod.Offsets:
				{
					SendByOffset (ref source, dirtyOnServer);
				}
				break;

				default:
				{
					SendRaw (ref source, dirtyOnServer);
				}
				break;
			}
		}

		public virtual void SendFrom<T> (ref T source, bool dirtyOnServer)
			where T : struct
		{
			// The same choice as ReceiveInto: primitives go by offsets, other structs by name.
			if (typeof (T).IsPrimitive)
			{
				SendFrom (ref source, ResolveMethod.Offsets, dirtyOnServer);
			}
			else
			{
				SendFrom (ref source, ResolveMethod.Auto, dirtyOnServer);
			}
		}

		public virtual void SendFrom<T> (T source, bool dirtyOnServer)
			where T : class
		{
			if (source == null)
			{
				throw new ArgumentNullException ("source");
			}

			SendByName (source, dirtyOnServer);
		}

		public virtual event EventHandler<LiveTypedItemEventArgs> TypedItemDirtiedWithData
		{
			add
			{
				// Locking on the item makes the handler change and the native watch or unwatch
				// call happen as one step with respect to other subscribers.
				lock (this)
				{
					m_typedItemDirtiedWithData += value;
					// This runs on every add that leaves handlers in place, so the native watch is
					// requested again for each new subscriber.
					if (m_typedItemDirtiedWithData != null)
					{
						NativeMethods.liveClientWatchTypedItem (Handle, m_watchDelegate);
					}
				}
			}
			remove
			{
				lock (this)
				{
					m_typedItemDirtiedWithData -= value;
					// Only removing the last handler removes the native watch; its result goes
					// through ThrowForResult.
					if (m_typedItemDirtiedWithData == null)
					{
						NativeMethods.ThrowForResult (NativeMethods.liveClientUnwatchTypedItem (Handle));
					}
				}
			}
		}

		/// <summary>
		/// Public so the event can be raised from outside the class; OnTypedItemDirtiedWithData
		/// passes the item itself as the sender.
		/// </summary>
		public virtual void raise_TypedItemDirtiedWithData (object sender, LiveTypedItemEventArgs e)
		{
			// Copying to a local keeps a concurrent remove from nulling the field between the
			// check and the call.
			EventHandler<LiveTypedItemEventArgs> handler = m_typedItemDirtiedWithData;
			if (handler != null)
			{
				handler (sender, e);
			}
		}

		#endregion

		#region Public Methods

		public virtual void CopyByName (object target, byte[] data)
		{
			// Copy the fields of data into an equivlanet value type target,
			// using the associated field names to explicitly determine which fields map.

			LiveCompositeType compositeType = m_liveType as LiveCompositeType;
			Type clrType = target.GetType ();
			// A non-composite item or a primitive target has no field names to match.
			if (compositeType == null || clrType.IsPrimitive)
			{
				throw new LiveTypedException ("Can't resolve by name on a primitive typed item.");
			}

			// Throws when any type field is missing from the target or has a different CLR type.
			FieldInfo[] clrFields = GetFieldInfoArray (compositeType, clrType);

			LiveTypeField f = null;
			int offset = 0;
			// data is read as the fields packed back to back in type order, each value starting
			// where the previous one's size ends. With sizes 2, 2 and 4, the fields are read at
			// offsets 0, 2 and 4.
			for (int i = 0; i < clrFields.Length; ++i)
			{
				f = compositeType.Fields[i];
				clrFields[i].SetValue (target, f.Primitive.Deserialize (data, offset));
				offset += f.Primitive.Size;
			}
		}

		#endregion

		#region Internal

		internal static LiveType GetTypeFromHandle (uint handle)
		{
			// Handles 1 through 12 map to the shared primitive type instances; any other handle is
			// treated as a composite.
			switch (handle)
			{
				case 1:
					return LivePrimitiveTypes.s_Bool;
				case 2:
					return LivePrimitiveTypes.s_Char;
				case 3:
					return LivePrimitiveTypes.s_Int8;
				case 4:
					return LivePrimitiveTypes.s_UInt8;
				case 5:
					return LivePrimitiveTypes.s_Int16;
				case 6:
					return LivePrimitiveTypes.s_UInt16;
				case 7:
					return LivePrimitiveTypes.s_Int32;
				case 8:
					return LivePrimitiveTypes.s_UInt32;
				case 9:
					return LivePrimitiveTypes.s_Int64;
				case 10:
					return LivePrimitiveTypes.s_UInt64;
				case 11:
					return LivePrimitiveTypes.s_Float;
				case 12:
					return LivePrimitiveTypes.s_Double;
			}

			// Everything else is just a composite
			LiveCompositeType compositeType;
			// Lookup and insert happen under one lock, so two threads can't both create an entry
			// and Add the same handle, which would throw on the duplicate key.
			lock (s_compositeTypeCache)
			{
				s_compositeTypeCache.TryGetValue (handle, out compositeType);
				if (compositeType == null)
				{
					compositeType = new LiveCompositeType (handle);
					s_compositeTypeCache.Add (handle, compositeType);
				}
			}
			return compositeType;
		}

		#endregion

		#region Private Methods

		/// <summary>
		/// Collect the mapping between the object's fields and this typed item's fields.
		/// </summary>
		/// <param name="compositeType"></param>
		/// <param name="clrType"></param>
		/// <returns></returns>
		private FieldInfo[] GetFieldInfoArray (LiveCompositeType compositeType, Type clrType)
		{
			LiveTypeField liveField = null;

			int fieldCount = compositeType.Fields.Count;
			FieldInfo[] fieldInfos = new FieldInfo[fieldCount];

			for (int i = 0; i < fieldCount; ++i)
			{
				liveField = compositeType.Fields[i];
				// Matches by exact, case-sensitive field name, whether public or not.
				fieldInfos[i] = clrType.GetField (liveField.Name, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);

				if (fieldInfos[i] == null)
				{
					throw new LiveTypedException (
						string.Format ("Couldn't find a field named \"{0}\" in type \"{1}\".",
							liveField.Name,
							clrType.ToString ()
						));
				}

				// Types must be equal exactly, with no widening or sign conversion: a CLR int
				// field never matches a primitive whose CLR type is uint.
				if (fieldInfos[i].FieldType != liveField.Primitive.GetClrType ())
				{
					throw new LiveTypedException (
						string.Format ("Type mismatch in field \"{0}\" in type \"{1}\"; expected \"{2}\", actually \"{3}\".",
							liveField.Name,
							clrType.ToString (),
							liveField.Primitive.GetClrType (),
							fieldInfos[i].FieldType
						));
				}
			}

			return fieldInfos;
		}

		private Dictionary<int, FieldInfo> GetOffsetToFieldInfoMapping (LiveCompositeType compositeType, Type clrType)
		{
			// Every instance field of the CLR type, public or not, is indexed by its marshaled
			// offset.
			FieldInfo[] clrFields = clrType.GetFields (BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance);
			Dictionary<int, FieldInfo> fieldInfosByOffsets = new Dictionary<int, FieldInfo> ();
			FieldInfo fieldInfo;
			for (int i = 0; i < clrFields.Length; ++i)
			{
				fieldInfo = clrFields[i];
				int offset;
				try
				{
					// Marshal.OffsetOf throws ArgumentException when the type has no marshalable
					// layout; that is rethrown as LiveTypedException with the original as the
					// inner exception.
					offset = Marshal.OffsetOf (clrType, fieldInfo.Name).ToInt32 ();
				}
				catch (ArgumentException e)
				{
					throw new LiveTypedException (
						string.Format ("Couldn't calculate the offset of field \"{0}\" in value type \"{1}\".",
							fieldInfo.Name,
							clrType.Name),
						e);
				}

				// Two fields at one offset, as with overlapping explicit layout, make Add throw
				// ArgumentException.
				fieldInfosByOffsets.Add (offset, fieldInfo);
			}

			FieldInfo offsetFieldInfo;
			LiveTypeField liveField;
			int testOffset = 0;
			// Walks the type fields with a running offset built from summed sizes and expects a
			// CLR field to begin at each one. For sizes 1 then 4, the second lookup is at offset
			// 1, so a CLR struct that pads the second field to offset 4 fails with
			// KeyNotFoundException. The CLR layout must be packed the same way as the type.
			for (int i = 0; i < compositeType.Fields.Count; ++i)
			{
				offsetFieldInfo = fieldInfosByOffsets[testOffset];
				liveField = compositeType.Fields[i];
				if (offsetFieldInfo.FieldType != liveField.Primitive.GetClrType ())
				{
					throw new LiveTypedException (
						string.Format ("Fields at offset \"{0}\" have differing types; expected \"{1}\", got \"{2}\".",
							testOffset,
							liveField.Primitive.GetClrType (),
							offsetFieldInfo.FieldType)
					);
				}
				testOffset += liveField.Primitive.Size;
			}

			return fieldInfosByOffsets;
		}

		private void RunCleanup ()
		{
			Cleanup ();
		}

		#endregion

		#region LiveDecorator

		internal override void Cleanup ()
		{
			// Dropping the handlers and the delegate reference first means nothing here keeps the
			// callback target reachable once the handle is freed.
			m_typedItemDirtiedWithData = null;
			m_watchDelegate = null;
			// The guard lets Cleanup run more than once, since Free on an unallocated handle
			// throws.
			if (m_watchDelegateHandle.IsAllocated)
			{
				m_watchDelegateHandle.Free ();
			}
			GC.SuppressFinalize (this);
			base.Cleanup ();
		}

		/// <summary>
		/// Releases the unmanaged resources used by the System.Object and optionally
		/// releases the managed resources.
		/// </summary>
		/// <param name="disposing">
		/// This parameter determines whether the method has been called directly or
		/// indirectly by a user’s code. Managed and unmanaged resources can be disposed
		/// when disposing parameter is true.
		/// </param>
		/// <remarks>
		/// If false, the method has been called by the runtime from inside the
		/// finalizer and you should not reference other objects.Only unmanaged resources
		/// can be disposed.
		/// </remarks>
		protected override void Dispose (bool disposing)
		{
			// Only the finalizer path does work here: it cleans up, then always lets the base
			// release its resources.
			if (!disposing)
			{
				try
				{
					RunCleanup ();
				}
				// This has to be run under any circumstances
				finally
				{
					base.Dispose (false);
				}
			}
		}

		protected virtual void OnTypedItemDirtiedWithData (LiveTypedItemEventArgs e)
		{
			raise_TypedItemDirtiedWithData (this, e);
		}

		#endregion
	}
}
