using System;
using System.Collections.Generic;

namespace Belravel.Live.Client.Typed
{
	/// <summary>
	/// A LiveObjects type.
	/// </summary>
	public interface ILiveType
	{
		/// <summary>The type's handle.</summary>
		UInt32 Handle { get; }
		/// <summary>The type's name.</summary>
		String Name { get; }
		/// <summary>The size of the type's data in bytes.</summary>
		int Size { get; }
	}

	/// <summary>
	/// A LiveObjects primitive type.
	/// </summary>
	public interface ILivePrimitiveType : ILiveType
	{
		/// <summary>The CLR type that holds a value of this type.</summary>
		Type GetClrType ();
		/// <summary>Read a value from data at offset.</summary>
		object Deserialize (byte[] data, int offset);
		/// <summary>Write a value to data at offset.</summary>
		void Serialize (object o, byte[] data, int offset);
	}

	/// <summary>
	/// A field of a LiveObjects composite type.
	/// </summary>
	public interface ILiveTypeField
	{
		/// <summary>The field's handle.</summary>
		UInt32 Handle { get; }
		/// <summary>The primitive type of the field's elements.</summary>
		ILivePrimitiveType Primitive { get; }
		/// <summary>The number of elements; 1 for a field that is not an array.</summary>
		int ArrayCount { get; }
		/// <summary>The field's name.</summary>
		String Name { get; }
	}

	/// <summary>
	/// The LiveObjects primitive types.
	/// </summary>
	public interface ILivePrimitiveTypes
	{
		/// <summary>bool, 4 bytes.</summary>
		ILivePrimitiveType Bool { get; }
		/// <summary>char, 1 byte.</summary>
		ILivePrimitiveType Char { get; }
		/// <summary>int8.</summary>
		ILivePrimitiveType Int8 { get; }
		/// <summary>uint8.</summary>
		ILivePrimitiveType UInt8 { get; }
		/// <summary>int16.</summary>
		ILivePrimitiveType Int16 { get; }
		/// <summary>uint16.</summary>
		ILivePrimitiveType UInt16 { get; }
		/// <summary>int32.</summary>
		ILivePrimitiveType Int32 { get; }
		/// <summary>uint32.</summary>
		ILivePrimitiveType UInt32 { get; }
		/// <summary>int64.</summary>
		ILivePrimitiveType Int64 { get; }
		/// <summary>uint64.</summary>
		ILivePrimitiveType UInt64 { get; }
		/// <summary>float.</summary>
		ILivePrimitiveType Float { get; }
		/// <summary>double.</summary>
		ILivePrimitiveType Double { get; }
	}

	/// <summary>
	/// How a typed item's data is mapped to a CLR value.
	/// </summary>
	public enum ResolveMethod
	{
		/// <summary>By field name.</summary>
		Auto,
		/// <summary>By marshaled field offset, with the layout checked.</summary>
		Offsets,
		/// <summary>As raw bytes, unchecked.</summary>
		Raw
	}

	/// <summary>
	/// An item decorated with its type.
	/// </summary>
	public interface ILiveTypedItem : ILiveItemDecorator
	{
		/// <summary>The item's type.</summary>
		ILiveType GetLiveType ();
		/// <summary>The item's fields; null for a primitive-typed item.</summary>
		ILiveTypedItemFieldCollection Fields { get; }
		/// <summary>Read the item into a struct.</summary>
		void ReceiveInto<T> (out T target, ResolveMethod resolveMethod) where T : struct;
		/// <summary>Read the item into a struct, by name or, for a primitive, by offsets.</summary>
		void ReceiveInto<T> (out T target) where T : struct;
		/// <summary>Read the item into an object by name.</summary>
		void ReceiveInto<T> (T target) where T : class;
		/// <summary>Write the item from a struct.</summary>
		void SendFrom<T> (ref T source, ResolveMethod resolveMethod, bool dirtyOnServer) where T : struct;
		/// <summary>Write the item from a struct, by name or, for a primitive, by offsets.</summary>
		void SendFrom<T> (ref T source, bool dirtyOnServer) where T : struct;
		/// <summary>Write the item from an object by name.</summary>
		void SendFrom<T> (T source, bool dirtyOnServer) where T : class;
		/// <summary>Raised by Update when the item's data changed, with the new data.</summary>
		event EventHandler<LiveTypedItemEventArgs> TypedItemDirtiedWithData;
	}

	/// <summary>
	/// A field of a typed item.
	/// </summary>
	public interface ILiveTypedItemField
	{
		/// <summary>The primitive type of the field's elements.</summary>
		ILivePrimitiveType Primitive { get; }
		/// <summary>The number of elements.</summary>
		int ArrayCount { get; }
		/// <summary>The field's name.</summary>
		String Name { get; }
		/// <summary>An element of an array field.</summary>
		ILiveTypedItemArrayFieldEntry this[int i] { get; }
		/// <summary>Read the field's value.</summary>
		T ReceiveAs<T> () where T : struct;
		/// <summary>Read the field's elements.</summary>
		T[] ReceiveArrayAs<T> () where T : struct;
		/// <summary>Write the field's value.</summary>
		void Send<T> (T source, bool dirtyOnServer) where T : struct;
		/// <summary>Write the field's elements.</summary>
		void SendArray<T> (T[] source, bool dirtyOnServer) where T : struct;
		/// <summary>The item the field belongs to.</summary>
		ILiveTypedItem ParentItem { get; }
		/// <summary>The field of the type.</summary>
		ILiveTypeField TypeField { get; }
		/// <summary>Read the field's value (its first element for an array).</summary>
		object Receive ();
		/// <summary>Read the field's elements.</summary>
		object[] ReceiveArray ();
		/// <summary>Read a char array as a NUL-padded string.</summary>
		String ReceiveString ();
		/// <summary>Write the field's value (its first element for an array).</summary>
		void Send (object source, bool dirtyOnServer);
		/// <summary>Write the field's elements from the first on.</summary>
		void SendArray (object[] source, bool dirtyOnServer);
		/// <summary>Write a char array as a NUL-padded string.</summary>
		void SendString (String source, bool dirtyOnServer);
	}

	/// <summary>
	/// A typed item's fields, in type order and by name.
	/// </summary>
	public interface ILiveTypedItemFieldCollection : IList<ILiveTypedItemField>
	{
		/// <summary>The field with this exact name.</summary>
		ILiveTypedItemField this[string fieldName] { get; }
	}

	/// <summary>
	/// One element of an array field.
	/// </summary>
	public interface ILiveTypedItemArrayFieldEntry
	{
		/// <summary>The array field.</summary>
		ILiveTypedItemField ArrayField { get; }
		/// <summary>The element's index.</summary>
		int Index { get; }
	}
}
