/*
 * Reports fixed support flags: Deci4pSupported always returns true and Deci3Supported always
 * returns false.
 */
using System.Runtime.InteropServices;

namespace Belravel.Live.Client
{
    internal static class Utilities
    {
        [return: MarshalAs(UnmanagedType.U1)]
        public static bool Deci4pSupported()
        {
            return true;
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public static bool Deci3Supported()
        {
            return false;
        }
    }
}
