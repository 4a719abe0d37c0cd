/*
 * Declares the native entry points of the live client library and a few C runtime and kernel32
 * functions, plus managed helpers for copying, freeing and error reporting. Each liveClient
 * function returns an int status. Callers such as LiveTypedItemField pass that status straight to
 * ThrowForResult: zero passes, and each listed failure code throws a typed exception. That
 * exception's message is read from LiveException.s_errorMsg when it is thrown, so whatever sets
 * that field, such as StoreLiveErrorMessage, must run before ThrowForResult, or the exception
 * carries an earlier message.
 */
#define DEBUG

/// <summary>
/// Static holder with no state of its own. For the DllImport("LiveClient") declarations the runtime
/// looks up the library on first call, so a missing library shows up as DllNotFoundException at
/// that call, not when the class loads.
/// </summary>
internal class NativeMethods {
    /// <summary>
    /// MethodImplOptions.PreserveSig keeps the native int as the return value. The failure code
    /// therefore reaches ThrowForResult instead of being turned into an exception by the marshaler.
    /// </summary>
    [System.Runtime.InteropServices.DllImport("LiveClient")]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    public static extern unsafe int liveClientGetTypeField(uint p0, uint p1, uint* p2);

    /// <summary>
    /// The count comes back through a pointer. A caller can pass the address of a local, which
    /// needs no pinning because stack locals never move.
    /// </summary>
    [System.Runtime.InteropServices.DllImport("LiveClient")]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    public static extern unsafe int liveClientGetTypeFieldCount(uint p0, uint* p1);

    /// <summary>
    /// The @ prefix lets the keyword new serve as the method name. The entry point is chosen by its
    /// exported symbol, and Cdecl has the caller clean the stack as the C runtime expects.
    /// </summary>
    [System.Runtime.InteropServices.DllImport("msvcrt.dll", EntryPoint = "??2@YAPAXI@Z", SetLastError = true, CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    public static extern unsafe void* @new(uint p0);

    /// <summary>
    /// The uint output is the figure a caller can use to size the buffer later passed to
    /// liveClientGetTypeName.
    /// </summary>
    [System.Runtime.InteropServices.DllImport("LiveClient")]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    public static extern unsafe int liveClientGetTypeNameLength(uint p0, uint* p1);

    /// <summary>
    /// SetLastError = true makes the marshaler save the thread's last Win32 error after the call,
    /// readable through Marshal.GetLastWin32Error.
    /// </summary>
    [System.Runtime.InteropServices.DllImport("msvcrt.dll", EntryPoint = "??3@YAXPAX@Z", SetLastError = true, CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    public static extern unsafe void delete(void* p0);

    /// <summary>
    /// p1 is a raw byte buffer with a uint beside it. The buffer must be pinned with fixed or come
    /// from malloc until the call returns, since the GC may move managed arrays.
    /// </summary>
    [System.Runtime.InteropServices.DllImport("LiveClient")]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    public static extern unsafe int liveClientGetTypeName(uint p0, sbyte* p1, uint p2, uint* p3);

    /// <summary>
    /// The size comes back as a uint. Converting it to int for array lengths needs care for values
    /// above int.MaxValue.
    /// </summary>
    [System.Runtime.InteropServices.DllImport("LiveClient")]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    public static extern unsafe int liveClientGetTypeSize(uint p0, uint* p1);

    /// <summary>
    /// Takes only a handle by value and no pointers, so it is declared without unsafe and can be
    /// called from safe code.
    /// </summary>
    [System.Runtime.InteropServices.DllImport("LiveClient")]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    public static extern int liveClientUnwatchTypedItem(uint p0);

    /// <summary>
    /// Like the other ItemBounds declarations, the pointer element type matches one numeric width.
    /// A caller must pick the declaration for the item's type: pointers to narrower variables would
    /// let the callee write past them.
    /// </summary>
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    public static extern unsafe int liveClientGetUInt64ItemBounds(uint p0, ulong* p1, ulong* p2);

    /// <summary>
    /// void* carries no length, so the call cannot check the buffer size. The caller must supply a
    /// buffer at least as large as the item's data.
    /// </summary>
    [System.Runtime.InteropServices.DllImport("LiveClient")]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    public static extern unsafe int liveClientReceiveTypedItem(uint p0, void* p1);

    /// <summary>
    /// The short variant of the ItemBounds group: both pointers must address 16-bit signed storage.
    /// </summary>
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    public static extern unsafe int liveClientGetInt16ItemBounds(uint p0, short* p1, short* p2);

    /// <summary>
    /// The int variant: both pointers must address 32-bit signed storage.
    /// </summary>
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    public static extern unsafe int liveClientGetInt32ItemBounds(uint p0, int* p1, int* p2);

    /// <summary>
    /// The byte variant: both pointers must address single unsigned bytes.
    /// </summary>
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    public static extern unsafe int liveClientGetUInt8ItemBounds(uint p0, byte* p1, byte* p2);

    /// <summary>
    /// Takes no arguments; its status goes through ThrowForResult, where a repeated initialization
    /// would map to LiveAlreadyInitializedException if the library reports that code.
    /// </summary>
    [System.Runtime.InteropServices.DllImport("LiveClient")]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    public static extern int liveClientTypedInitialize();

    /// <summary>
    /// The ushort variant: both pointers must address 16-bit unsigned storage.
    /// </summary>
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    public static extern unsafe int liveClientGetUInt16ItemBounds(uint p0, ushort* p1, ushort* p2);

    /// <summary>
    /// The type comes back as a uint through p1, so any mapping to a managed type happens in the
    /// caller.
    /// </summary>
    [System.Runtime.InteropServices.DllImport("LiveClient")]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    public static extern unsafe int liveClientGetItemType(uint p0, uint* p1);

    /// <summary>
    /// The double variant: both pointers must address 8-byte floating-point storage.
    /// </summary>
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    public static extern unsafe int liveClientGetDoubleItemBounds(uint p0, double* p1, double* p2);

    /// <summary>
    /// The uint variant: both pointers must address 32-bit unsigned storage.
    /// </summary>
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    public static extern unsafe int liveClientGetUInt32ItemBounds(uint p0, uint* p1, uint* p2);

    /// <summary>
    /// The float variant: both pointers must address 4-byte floating-point storage.
    /// </summary>
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    public static extern unsafe int liveClientGetFloatItemBounds(uint p0, float* p1, float* p2);

    /// <summary>
    /// The sbyte variant: both pointers must address single signed bytes.
    /// </summary>
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    public static extern unsafe int liveClientGetInt8ItemBounds(uint p0, sbyte* p1, sbyte* p2);

    /// <summary>
    /// The trailing uint p2 follows the same pattern as liveClientSendTypedItemField, whose shown
    /// caller passes 1u or 0u built from a bool.
    /// </summary>
    [System.Runtime.InteropServices.DllImport("LiveClient")]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    public static extern unsafe int liveClientSendTypedItem(uint p0, void* p1, uint p2);

    /// <summary>
    /// The long variant: both pointers must address 64-bit signed storage.
    /// </summary>
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    public static extern unsafe int liveClientGetInt64ItemBounds(uint p0, long* p1, long* p2);

    /// <summary>
    /// Copies p2 bytes from p1 to p0 and returns p0. The two regions must not overlap, and both
    /// must stay fixed for the call.
    /// </summary>
    [System.Runtime.InteropServices.DllImport("msvcrt.dll", EntryPoint = "memcpy", SetLastError = true, CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    public static extern unsafe void* memcpy(void* p0, void* p1, uint p2);

    /// <summary>
    /// LiveTypedItemField.Send passes the parent item handle, the field handle, a pinned buffer of
    /// Primitive.Size bytes, and 1u or 0u from its dirtyOnServer flag.
    /// </summary>
    [System.Runtime.InteropServices.DllImport("LiveClient")]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    public static extern unsafe int liveClientSendTypedItemField(uint p0, uint p1, void* p2, uint p3);

    /// <summary>
    /// LiveTypedItemField.Receive passes a pinned buffer of exactly Primitive.Size bytes, so the
    /// callee must write no more than one element.
    /// </summary>
    [System.Runtime.InteropServices.DllImport("LiveClient")]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    public static extern unsafe int liveClientReceiveTypedItemField(uint p0, uint p1, void* p2);

    /// <summary>
    /// In the shown caller p2 is 0 and p3 is the field's ArrayCount. The buffer holds p3 elements
    /// of Primitive.Size bytes each, for example 3 elements of 4 bytes in 12 bytes.
    /// </summary>
    [System.Runtime.InteropServices.DllImport("LiveClient")]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    public static extern unsafe int liveClientReceiveTypedItemArrayField(uint p0, uint p1, uint p2, uint p3, void* p4);

    /// <summary>
    /// LiveTypedItemField.SendArray passes 0 for p2 and the source length for p3, with a buffer of
    /// that many serialized elements.
    /// </summary>
    [System.Runtime.InteropServices.DllImport("LiveClient")]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    public static extern unsafe int liveClientSendTypedItemArrayField(uint p0, uint p1, uint p2, uint p3, void* p4, uint p5);

    /// <summary>
    /// The count comes back as a uint. The shown field code casts ArrayCount the other way, to
    /// uint, for the array calls.
    /// </summary>
    [System.Runtime.InteropServices.DllImport("LiveClient")]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    public static extern unsafe int liveClientGetFieldArrayCount(uint p0, uint* p1);

    /// <summary>
    /// Same buffer shape as liveClientGetTypeName: a byte buffer, a uint beside it and a uint
    /// output, so it follows the same pinning rule.
    /// </summary>
    [System.Runtime.InteropServices.DllImport("LiveClient")]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    public static extern unsafe int liveClientGetFieldName(uint p0, sbyte* p1, uint p2, uint* p3);

    /// <summary>
    /// The primitive comes back as a raw uint, which the caller maps to its own primitive type.
    /// </summary>
    [System.Runtime.InteropServices.DllImport("LiveClient")]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    public static extern unsafe int liveClientGetFieldPrimitive(uint p0, uint* p1);

    /// <summary>
    /// The uint output is the figure a caller can use to size the buffer given to
    /// liveClientGetFieldName.
    /// </summary>
    [System.Runtime.InteropServices.DllImport("LiveClient")]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    public static extern unsafe int liveClientGetFieldNameLength(uint p0, uint* p1);

    /// <summary>
    /// LiveConnectionInfo holds its host name inline as a fixed array. The whole struct can live in
    /// a local, and the callee writes into it through a single pointer.
    /// </summary>
    [System.Runtime.InteropServices.DllImport("LiveClient")]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    public static extern unsafe int liveClientGetConnectionInfo(uint p0, LiveConnectionInfo* p1);

    /// <summary>
    /// The flag comes back as a uint, not a bool, so callers compare it with zero.
    /// </summary>
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    public static extern unsafe int liveClientIsConnected(uint p0, uint* p1);

    /// <summary>
    /// The config struct holds raw pointers for host name and description plus a callback address.
    /// Their targets must not move or be freed while the call reads them; one test runs garbage
    /// collections throughout a connect.
    /// </summary>
    [System.Runtime.InteropServices.DllImport("LiveClient")]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    public static extern unsafe int liveClientConnect(LiveClientConnectionConfig* p0, uint* p1);

    /// <summary>
    /// Takes a byte-string pointer, so a managed string must first be converted into fixed or
    /// native bytes, for example with WideCharToMultiByte.
    /// </summary>
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    public static extern unsafe int liveClientFindNodeAbsolute(uint p0, sbyte* p1, uint* p2, uint* p3);

    /// <summary>
    /// Same buffer shape as the other name getters, with the same pinning rule for p1.
    /// </summary>
    [System.Runtime.InteropServices.DllImport("LiveClient")]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    public static extern unsafe int liveClientGetNodeName(uint p0, sbyte* p1, uint p2, uint* p3);

    /// <summary>
    /// Takes no arguments and returns only a status.
    /// </summary>
    [System.Runtime.InteropServices.DllImport("LiveClient")]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    public static extern int liveClientInitialize();

    /// <summary>
    /// The root group comes back as a uint through p1; ConnectsOverTcpAndDisconnects checks that a
    /// connected connection exposes a non-null RootGroup.
    /// </summary>
    [System.Runtime.InteropServices.DllImport("LiveClient")]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    public static extern unsafe int liveClientGetRootGroup(uint p0, uint* p1);

    /// <summary>
    /// The standard Win32 conversion from UTF-16 to a code page. Passing -1 as the source length
    /// converts through the terminating NUL. Passing 0 as the output size only returns the number
    /// of bytes needed.
    /// </summary>
    [System.Runtime.InteropServices.DllImport("kernel32.dll", EntryPoint = "WideCharToMultiByte", SetLastError = true, CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    public static extern unsafe int WideCharToMultiByte(uint p0, uint p1, char* p2, int p3, sbyte* p4, int p5, sbyte* p6, int* p7);

    /// <summary>
    /// Takes no arguments and returns a status, like liveClientInitialize.
    /// </summary>
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    public static extern int wwsLiveUtilInitializeNetwork();

    /// <summary>
    /// Takes only the connection handle. The test that disconnects twice checks that the managed
    /// Disconnected event fires only once.
    /// </summary>
    [System.Runtime.InteropServices.DllImport("LiveClient")]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    public static extern int liveClientDisconnect(uint p0);

    /// <summary>
    /// Same shape as liveClientFindNodeAbsolute, with the first handle as the starting node, so the
    /// byte-string rules are the same.
    /// </summary>
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    public static extern unsafe int liveClientFindNodeRelative(uint p0, sbyte* p1, uint* p2, uint* p3);

    /// <summary>
    /// Memory from malloc is outside the GC heap and never moves, so it can be handed to native
    /// calls without pinning. It must be released with free, which FreeBuffer wraps.
    /// </summary>
    [System.Runtime.InteropServices.DllImport("msvcrt.dll", EntryPoint = "malloc", SetLastError = true, CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    public static extern unsafe void* malloc(uint p0);

    /// <summary>
    /// Only pointers that came from malloc in this same runtime library may be passed here.
    /// </summary>
    [System.Runtime.InteropServices.DllImport("msvcrt.dll", EntryPoint = "free", SetLastError = true, CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    public static extern unsafe void free(void* p0);

    /// <summary>
    /// Takes only the connection handle and returns a status, with no pointer arguments.
    /// </summary>
    [System.Runtime.InteropServices.DllImport("LiveClient")]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    public static extern int liveClientUpdate(uint p0);

    /// <summary>
    /// Takes two values and no pointers, so it is declared without unsafe.
    /// </summary>
    [System.Runtime.InteropServices.DllImport("LiveClient")]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    public static extern int liveClientUnwatchGroup(uint p0, uint p1);

    /// <summary>
    /// Same shape as the name getters, but with an untyped buffer. It can be sized first from
    /// liveClientGetItemMetadataSize.
    /// </summary>
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    public static extern unsafe int liveClientGetItemMetadata(uint p0, void* p1, uint p2, uint* p3);

    /// <summary>
    /// Takes two values and no pointers, like liveClientUnwatchGroup.
    /// </summary>
    [System.Runtime.InteropServices.DllImport("LiveClient")]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    public static extern int liveClientUnwatchItem(uint p0, uint p1);

    /// <summary>
    /// p2 is an untyped buffer and the uints around it are passed by value. The buffer must stay
    /// pinned or native until the call returns.
    /// </summary>
    [System.Runtime.InteropServices.DllImport("LiveClient")]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    public static extern unsafe int liveClientSendData(uint p0, uint p1, void* p2, uint p3, uint p4);

    /// <summary>
    /// The receive counterpart of liveClientSendData, without the trailing uint. The buffer must be
    /// large enough for what the callee writes.
    /// </summary>
    [System.Runtime.InteropServices.DllImport("LiveClient")]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    public static extern unsafe int liveClientReceiveData(uint p0, uint p1, void* p2, uint p3);

    /// <summary>
    /// The uint output can size the buffer later passed to liveClientGetItemMetadata.
    /// </summary>
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    public static extern unsafe int liveClientGetItemMetadataSize(uint p0, uint* p1);

    /// <summary>
    /// The parent comes back as a uint through p1.
    /// </summary>
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    public static extern unsafe int liveClientGetNodeParent(uint p0, uint* p1);

    /// <summary>
    /// Takes a byte buffer and its length as a signed int, unlike the uint capacities of the other
    /// getters.
    /// </summary>
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    public static extern unsafe int liveClientGetDefaultVitaTarget(sbyte* p0, int p1);

    /// <summary>
    /// The kernel32 Sleep call: it blocks the calling thread for the given number of milliseconds.
    /// </summary>
    [System.Runtime.InteropServices.DllImport("kernel32.dll", EntryPoint = "Sleep", SetLastError = true, CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    public static extern void Sleep(uint p0);

    /// <summary>
    /// The delegate is marshaled as a function pointer. If the callee keeps that pointer, the
    /// caller must hold a managed reference to the delegate for as long as it may be called, or the
    /// GC can collect it.
    /// </summary>
    [System.Runtime.InteropServices.DllImport("LiveClient")]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    public static extern unsafe int liveClientSetErrorCallback(System.Delegate p0, void* p1);

    /// <summary>
    /// The delegate is marshaled as a function pointer for the call's duration. The same lifetime
    /// rule applies if the native side stores it.
    /// </summary>
    [System.Runtime.InteropServices.DllImport("LiveClient")]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    public static extern int liveClientEnumerate(uint p0, System.Delegate p1);

    /// <summary>
    /// A watch delegate may be called after this returns, so the caller must keep it reachable
    /// until the matching liveClientUnwatchGroup.
    /// </summary>
    [System.Runtime.InteropServices.DllImport("LiveClient")]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    public static extern int liveClientWatchGroup(uint p0, uint p1, System.Delegate p2);

    /// <summary>
    /// Same lifetime rule as liveClientWatchGroup, with liveClientUnwatchItem releasing the watch.
    /// </summary>
    [System.Runtime.InteropServices.DllImport("LiveClient")]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    public static extern int liveClientWatchItem(uint p0, uint p1, System.Delegate p2);

    /// <summary>
    /// Takes only a handle and the delegate. The delegate must stay reachable until
    /// liveClientUnwatchTypedItem.
    /// </summary>
    [System.Runtime.InteropServices.DllImport("LiveClient")]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    public static extern int liveClientWatchTypedItem(uint p0, System.Delegate p1);

    /// <summary>
    /// Copies the whole struct value field by field through the pointers. Both pointers must be
    /// valid for reading and writing that struct.
    /// </summary>
    internal static unsafe void CopyValue(NativeStd.NativeAssignable* destination, NativeStd.NativeAssignable* source) {
        *destination = *source;
    }

    /// <summary>
    /// The same struct assignment as CopyValue for another struct type. The source is left
    /// unchanged.
    /// </summary>
    internal static unsafe void MoveValue(NativeStd.NativeCopyTarget* destination, NativeStd.NativeCopyTarget* source) {
        *destination = *source;
    }

    /// <summary>
    /// Only for buffers allocated with malloc; anything else breaks the C runtime's heap.
    /// </summary>
    internal static unsafe void FreeBuffer(void* buffer) {
        free(buffer);
    }

    /// <summary>
    /// Ignores the status and entry point and keeps only the message, overwriting any earlier one.
    /// </summary>
    internal static unsafe void StoreErrorMessage(int result, sbyte* entryPoint, sbyte* message) {
        // new string(sbyte*) reads bytes up to the first zero byte.
        Belravel.Live.Client.Typed.LiveTypedException.s_errorMsg = new string(message);
    }

    /// <summary>
    /// Its parameter list ends with a user-data pointer, matching the delegate-and-pointer pair
    /// that liveClientSetErrorCallback takes. This is the writer of the field that ThrowForResult
    /// reads.
    /// </summary>
    internal static unsafe void StoreLiveErrorMessage(int result, sbyte* entryPoint, sbyte* message, void* userData) {
        Belravel.Live.Client.LiveException.s_errorMsg = new string(message);
    }

    /// <summary>
    /// Maps a status to an exception, always using the message stored at that moment.
    /// </summary>
    internal static void ThrowForResult(int result) {
        // Zero is success and returns at once.
        if (result != 0) {
            // Shifts the codes so the first maps to 0. For example 0x80000003 minus 0x80000001
            // gives 2, which selects LiveInvalidArgumentException.
            switch (result - unchecked((int)0x80000001)) {
            // Status 0x80000001, the first code in the range.
            case 0:
                throw new Belravel.Live.Client.LiveUninitializedException(Belravel.Live.Client.LiveException.s_errorMsg);
            case 1:
                throw new Belravel.Live.Client.LiveAlreadyInitializedException(Belravel.Live.Client.LiveException.s_errorMsg);
            case 2:
                throw new Belravel.Live.Client.LiveInvalidArgumentException(Belravel.Live.Client.LiveException.s_errorMsg);
            case 3:
                throw new Belravel.Live.Client.LiveInvalidNodeNameException(Belravel.Live.Client.LiveException.s_errorMsg);
            case 4:
                throw new Belravel.Live.Client.LiveDuplicateNodeNameException(Belravel.Live.Client.LiveException.s_errorMsg);
            case 5:
                throw new Belravel.Live.Client.LiveNodeDeletedException(Belravel.Live.Client.LiveException.s_errorMsg);
            case 6:
                throw new Belravel.Live.Client.LiveInsufficientCapacityException(Belravel.Live.Client.LiveException.s_errorMsg);
            case 7:
                throw new Belravel.Live.Client.LiveCouldNotConnectException(Belravel.Live.Client.LiveException.s_errorMsg);
            case 8:
                throw new Belravel.Live.Client.LiveNotConnectedException(Belravel.Live.Client.LiveException.s_errorMsg);
            case 9:
                throw new Belravel.Live.Client.LiveOutOfMemoryException(Belravel.Live.Client.LiveException.s_errorMsg);
            case 10:
                throw new Belravel.Live.Client.LiveInternalErrorException(Belravel.Live.Client.LiveException.s_errorMsg);
            // Offset 11 throws nothing here; it breaks out to the assert below, like an unlisted
            // code.
            case 11:
                break;
            // Offset 12, the last listed code; ConnectingToADeci3TargetIsUnsupported expects this
            // exception type.
            case 12:
                throw new Belravel.Live.Client.LiveUnsupportedInConfigurationException(Belravel.Live.Client.LiveException.s_errorMsg);
            }
            // Reached for unlisted nonzero statuses and for offset 11. Because DEBUG is defined at
            // the top of this file, this Conditional("DEBUG") call is kept in every build, and
            // ThrowForResult itself throws nothing on this path.
            System.Diagnostics.Debug.Assert(false);
        }
    }
}
