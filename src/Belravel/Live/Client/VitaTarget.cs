/*
 * A target whose identity is only its name: equality, hash code and ToString all come from m_name,
 * and == and != go through Equals with null handling.
 */
using System;

namespace Belravel.Live.Client
{
    internal class VitaTarget : IVitaTarget
    {
        public virtual string Name
        {
            get { return this.m_name; }
            set { this.m_name = value; }
        }

        [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
        public override bool Equals(object rhs)
        {
            VitaTarget vitaTarget = rhs as VitaTarget;
            // Returns false for null or non-VitaTarget arguments; otherwise compares names
            // ordinally, so two null names count as equal.
            return !object.ReferenceEquals(vitaTarget, null) && this.m_name == vitaTarget.m_name;
        }

        public override int GetHashCode()
        {
            // This throws when the name is null. Changing Name after the target is stored in a
            // hashed collection changes its hash.
            return this.m_name.GetHashCode();
        }

        public override string ToString()
        {
            return this.m_name;
        }

        [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
        public static bool operator ==(VitaTarget lhs, VitaTarget rhs)
        {
            // Two nulls are equal and null against non-null is unequal, without ever calling
            // Equals on null.
            if (object.ReferenceEquals(lhs, null))
            {
                return object.ReferenceEquals(rhs, null);
            }
            return lhs.Equals(rhs);
        }

        [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
        public static bool operator !=(VitaTarget lhs, VitaTarget rhs)
        {
            return !(lhs == rhs);
        }

        private string m_name;
    }
}
