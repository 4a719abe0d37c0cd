using System;
using System.ComponentModel;

namespace Belravel.Live.Client.Typed
{
    partial class LiveTypedItemConverter
    {
        partial class PropertyDescriptor
        {
            /// <summary>
            /// The property of a primitive typed item: its value.
            /// </summary>
            public PropertyDescriptor(LivePrimitiveType pt)
                : base(typeof(LiveTypedItem), "Value", pt.GetClrType())
            {
                m_pt = pt;
            }

            /// <summary>
            /// The property of a field: a value, a String for a char array, else an array.
            /// </summary>
            public PropertyDescriptor(ILiveTypedItemField field)
                : base(typeof(LiveTypedItem), field.Name, GetPropertyType(field))
            {
                m_field = field;
            }

            private static Type GetPropertyType(ILiveTypedItemField field)
            {
                if (field.ArrayCount == 1)
                    return field.Primitive.GetClrType();
                if (field.Primitive == LivePrimitiveTypes.s_Char)
                    return typeof(String);
                return field.Primitive.GetClrType().MakeArrayType();
            }
        }
    }
}
