/*
 * Two marker structs expose static copy and move entry points on raw pointers, each passing both
 * pointers unchanged to the matching NativeMethods call.
 */
using System.Runtime.CompilerServices;
using Microsoft.VisualC;

namespace NativeStd
{
    internal struct NativeAssignable
    {
        [SpecialName]
        public static unsafe void CopyValue(NativeAssignable* destination, NativeAssignable* source)
        {
            NativeMethods.CopyValue(destination, source);
        }
    }

    internal struct NativeCopyTarget
    {
        [SpecialName]
        public static unsafe void MoveValue(NativeCopyTarget* destination, NativeCopyTarget* source)
        {
            NativeMethods.MoveValue(destination, source);
        }
    }
}
