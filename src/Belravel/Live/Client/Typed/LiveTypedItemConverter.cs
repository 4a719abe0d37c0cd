/*
 * Lets a PropertyGrid show and edit a LiveTypedItem by turning its type into property descriptors.
 * A primitive item gets one descriptor and a composite item gets one per field. GetValue and
 * SetValue then read and write the live item along matching paths: whole-item bytes for a
 * primitive, a single value for a one-element field, a string for a Char field, and element by
 * element otherwise.
 */
using System;
using Belravel.Live.Client;
using System.ComponentModel;

namespace Belravel.Live.Client.Typed
{
    /// <summary>
    /// A type converter that converts LiveTypeField objects into a property tree for a PropertyGrid.
    /// </summary>
    partial class LiveTypedItemConverter : TypeConverter
    {
        /// <summary>
        /// A property descriptor that represents primitive types as well as lists of primitive types.
        /// </summary>
        partial class PropertyDescriptor : SimplePropertyDescriptor
        {
            /// <summary>
            /// Category reports this type's name when it is set and otherwise falls back to the
            /// name of the field's parent item type.
            /// </summary>
            private readonly ILivePrimitiveType m_pt;
            private readonly ILiveTypedItemField m_field;

            public override Object GetValue(Object component)
            {
                LiveTypedItem item = component as LiveTypedItem;
                if (item == null)
                    return null;

                // A primitive item is decoded as a whole from offset 0 of its received bytes, and
                // m_field is not consulted.
                LivePrimitiveType pt = item.GetLiveType() as LivePrimitiveType;
                if ( pt != null )
                    return pt.Deserialize(item.Receive(), 0);
                // Convert.ChangeType coerces the received value to the primitive's CLR type, so
                // the grid sees, for example, an Int16.
                if (m_field.ArrayCount == 1)
                    return Convert.ChangeType(m_field.Receive(), m_field.Primitive.GetClrType());
                if (m_field.Primitive == LivePrimitiveTypes.s_Char)
                    return m_field.ReceiveString();

                Object[] objArray = m_field.ReceiveArray();
                // Array.CreateInstance builds a typed array, such as Int32[] for a four-element
                // Int32 field, rather than object[].
                Array array = Array.CreateInstance(m_field.Primitive.GetClrType(), objArray.Length);

                for (int i = 0; i < objArray.Length; ++i)
                    array.SetValue(Convert.ChangeType(objArray[i], m_field.Primitive.GetClrType()), i);

                return array;
            }

            public override void SetValue(Object component, Object value)
            {
                LiveTypedItem item = component as LiveTypedItem;
                if (item == null)
                    return;

                LivePrimitiveType pt = item.GetLiveType() as LivePrimitiveType;
                if (pt != null)
                {
                    Byte[] data = new Byte[pt.Size];
                    pt.Serialize(value, data, 0);
                    item.Send(data, true);

                    return;
                }

                if (m_field.ArrayCount == 1)
                {
                    m_field.Send(value, true);

                    return;
                }
                if (m_field.Primitive == LivePrimitiveTypes.s_Char)
                {
                    m_field.SendString((String)value, true);
                    return;
                }

                // Exactly ArrayCount elements are copied out of the edited Array into an object[]
                // before sending.
                object[] array = new object[m_field.ArrayCount];
                for (Int32 i = 0; i < array.Length; ++i)
                    array[i] = ((Array)value).GetValue(i);

                m_field.SendArray(array, true);
            }

            public override String Category
            {
                get
                {
                    if (m_pt != null)
                        return m_pt.Name;

                    return m_field.ParentItem.GetLiveType().Name;
                }
            }
        }

        public override Boolean GetPropertiesSupported(ITypeDescriptorContext context)
        {
            return true;
        }

        public override PropertyDescriptorCollection GetProperties(ITypeDescriptorContext context, Object value, Attribute[] attributes)
        {
            // context.Instance takes precedence over value, and anything that is not a
            // LiveTypedItem gets null.
            LiveTypedItem listItem = (context.Instance ?? value) as LiveTypedItem;
            if (listItem == null)
                return null;

            LivePrimitiveType pt = listItem.GetLiveType() as LivePrimitiveType;

            PropertyDescriptor[] descriptors;
            if (pt != null)
            {
                descriptors = new PropertyDescriptor[1];
                descriptors[0] = new PropertyDescriptor(pt);
            }
            else
            {
                LiveCompositeType compositeType = listItem.GetLiveType() as LiveCompositeType;

                // The count comes from the composite type's fields, while each descriptor is built
                // from the item's Fields entry at the same index.
                descriptors = new PropertyDescriptor[compositeType.Fields.Count];
                for (Int32 i = 0; i < descriptors.Length; ++i)
                    descriptors[i] = new PropertyDescriptor(listItem.Fields[i]);
            }
            // Passing true makes the collection read-only.
            return new PropertyDescriptorCollection(descriptors, true);
        }
    }
}
