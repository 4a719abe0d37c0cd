// The native live client's structs, laid out as in its C header.
#pragma warning disable 0649 // filled in by the native client

internal unsafe struct LiveConnectionInfo {
    /// <summary>
    /// A fixed inline array, so the host name bytes are part of the struct itself and
    /// liveClientGetConnectionInfo can fill them through one pointer.
    /// </summary>
    public fixed sbyte hostName[256];
    public uint port;
}

internal unsafe struct LiveClientConnectionConfig {
    /// <summary>
    /// Raw pointers that liveClientConnect reads. Their targets must stay valid and unmoved during
    /// that call.
    /// </summary>
    public sbyte* hostName;
    public uint port;
    public sbyte* description;
    // void (*)(uint connection, LiveConnectionInfo* info)
    public System.IntPtr disconnectCallback;
}

internal struct LiveClientEnumerateArgs {
    public uint handle;
    public uint size;
}

/// <summary>
/// Implicit values 0 and 1; the order must match the native numbering.
/// </summary>
internal enum LiveAction {
    Create,
    Destroy
}

internal struct LiveClientWatchGroupArgs {
    public LiveAction action;
    public uint childHandle;
    public uint childType;
}

internal unsafe struct LiveClientWatchItemArgs {
    public uint item;
    public uint watchFlag;
    /// <summary>
    /// data and size describe one buffer that belongs to the caller of the watch.
    /// </summary>
    public void* data;
    public uint size;
}

internal unsafe struct LiveClientWatchTypedItemArgs {
    public uint item;
    public void* data;
    public uint size;
}
