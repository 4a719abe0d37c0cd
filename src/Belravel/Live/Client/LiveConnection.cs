/*
 * Manages one native live-data connection. The native handle is kept in a static map so the static
 * disconnect callback can find the owning object, and one node object is cached per native node
 * handle. Nodes are built lazily by LookupOrCreateNode as enumerations report handles, with a
 * shared native buffer used to read each name. Update must be called while connected to process
 * pending socket I/O. Disconnect closes the native link, cleans up every cached node and frees the
 * name buffer, and Dispose and the finalizer both end in Disconnect.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace Belravel.Live.Client {
	/// <summary>
	/// Represents an LiveConnection to the PS3 or Devkit that allows access to the live data.
	/// </summary>
	internal partial class LiveConnection : ILiveConnection, IDisposable {
		/// <summary>
		/// Default TCP port for PS3.
		/// </summary>
		public const int TcpDefaultPort = 1338;

		// Declare a delegate for Connection error-callback functions.
		private unsafe delegate void ConnectionDelegate(uint connection, global::LiveConnectionInfo* info);

		// A static map used to lookup LiveConnection objects given their native
		// connection handle. We never remove objects from this map except in cases
		// where we can guarantee no other references still exist in native code,
		// else code will crash when we lookup a now-stale handle.
		private static Dictionary<uint, LiveConnection> s_connectionMap;

		// Hang onto our callback delegate and pin it so we can always free it up!
		private static ConnectionDelegate s_disconnected;
		/// <summary>
		/// Held together with s_disconnected so the static disconnect delegate stays reachable
		/// while native code can call it.
		/// </summary>
		private static GCHandle s_disconnectedHandle;
		#region Class Member Data

		// native connection handle
		uint m_connection;
		// Remote info
		LiveConnectionInfo m_connectionInfo;

		/// <summary>
		/// This is the backing field for the Disconnected event. raise_Disconnected reads it, and
		/// ConnectionCallback also reads it directly.
		/// </summary>
		EventHandler m_disconnected;

		// root group for this connection
		private LiveGroup m_rootGroup;
		// Map node handles to node objects
		private Dictionary<uint, LiveNode> m_nodeMap;

		/// <summary>
		/// Native buffer that liveClientGetNodeName fills with each node's name before the managed
		/// string is built. Disconnect frees it, nulls it and resets m_nameBufferLength to 0.
		/// </summary>
		unsafe sbyte* m_nameBuffer;
		uint m_nameBufferLength;
		#endregion

		#region Constructors
		/// <summary>
		/// Construct a new LiveConnection and connect to the PS3 as an LiveConnection client.
		/// </summary>
		/// <exception cref="Belravel.Live.Client.LiveException">Thrown if the connection fails</exception>
		/// <param name="hostname">PS3 hostname</param>
		/// <param name="port">PS3 TCP port number</param>
		/// <param name="description">Information describing this client</param>
		public LiveConnection(String hostname, int port, String description) {
			// The connection is made immediately, so a failed connection surfaces as an exception
			// from the constructor itself.
			Connect(hostname, port, description);
		}

		/// <summary>
		/// Construct a new LiveConnection and connect to the PS3 or devkit.
		/// </summary>
		/// <exception cref="Belravel.Live.Client.LiveException">Thrown if the connection fails</exception>
		/// <param name="hostname">PS3 hostname</param>
		/// <param name="port">PS3 TCP port number</param>
		public LiveConnection(String hostname, int port) {
			Connect(hostname, port);
		}

		/// <summary>
		/// Construct a new LiveConnection but don't connect at this time.
		/// </summary>
		public LiveConnection() {
		}

		/// <summary>
		/// Disconnect checks IsConnected first, so finalizing an object that never connected, or
		/// was already disconnected, does nothing.
		/// </summary>
		~LiveConnection() {
			// Dispose handles the standard .NET idiom. Cleanup is the common handler.
			Dispose(false);
		}

		/// <summary>
		/// Release the LiveConnection's managed and unmanaged resources.
		/// </summary>
		protected virtual void Dispose(Boolean disposing) {
			if (disposing) {
				// Release managed and unmanaged objects
				this.CleanupManaged();
			} else {
				// Release unmanaged objects
				this.CleanupUnmanaged();
			}
		}

		/// <summary>
		/// Release resources when the object is disposed explicitly.
		/// </summary>
		private void CleanupManaged() {
			// Call to dispose the unmanaged resources.
			CleanupUnmanaged();
		}

		/// <summary>
		/// Dispose of the native code's native persistent memory.
		/// </summary>
		private void CleanupUnmanaged() {
			// Close current connection
			Disconnect();
		}

		/// <summary>
		/// Release the object's resources. Used for implementing the IDisposable interface.
		/// </summary>
		public void Dispose() {
			Dispose(true);
			// Tell .NET not to call the finalizer since we've already cleaned up our resources.
			GC.SuppressFinalize(this);
		}
		#endregion

		#region Public Interface
		/// <summary>
		/// Connect to the specified PS3 target.
		/// </summary>
		/// <exception cref="Belravel.Live.Client.LiveException">Thrown if the connection fails</exception>
		/// <param name="target">Specifies the PS3 target</param>
		public virtual void Connect(IPs3Target target) {
			// Delegates to the two-argument overload with a fixed client description.
			Connect(target, "Belravel.Live.Client Connection (DECI3)");
		}

		/// <summary>
		/// Connect to the PS3 or devkit on the specified hostname and port.
		/// </summary>
		/// <exception cref="Belravel.Live.Client.LiveException">Thrown if the connection fails</exception>
		/// <param name="hostname">PS3 hostname</param>
		/// <param name="port">PS3 TCP port number</param>
		public virtual void Connect(String hostname, int port) {
			Connect(hostname, port, "Belravel.Live.Client Connection (TCP)");
		}

		/// <summary>
		/// Disconnect from the PS3.
		/// </summary>
		public virtual unsafe void Disconnect() {
			// The guard makes repeated Disconnect calls do nothing. m_connection is still valid in
			// the steps below and is zeroed only after being used as the map key.
			if (IsConnected) {
				// Close our native C connection.
				NativeMethods.liveClientDisconnect(m_connection);

				// Remove the item from the connection-to-object map.
				s_connectionMap.Remove(m_connection);

				// Mark our connection invalid (for IsConnected, etc)
				m_connection = 0;

				// Notify all nodes we're outta here.
				foreach (LiveNode node in m_nodeMap.Values) {
					// Every cached node is cleaned up before the map is cleared. After that, a
					// later lookup of any handle builds a fresh node object.
					node.Cleanup();
				}
				m_nodeMap.Clear();
				m_rootGroup = null;
				m_nameBufferLength = 0;
				// The buffer is freed only after node creation can no longer use it. Nulling the
				// pointer and zeroing the length leave no reference to the freed memory.
				NativeMethods.free(m_nameBuffer);
				m_nameBuffer = null;
			}
		}

		/// <summary>
		/// Event called when the connection is lost.
		/// </summary>
		public virtual event EventHandler Disconnected {
			add { 
				// Adds and removes lock on this instance so concurrent subscribers don't overwrite
				// each other's combined delegate.
				lock (this) {
					m_disconnected = (EventHandler)Delegate.Combine(m_disconnected, value); 
				} 
			} 
			remove { 
				lock (this) {
					m_disconnected = (EventHandler)Delegate.Remove(m_disconnected, value); 
				} 
			} 
		} // public event EventHandler (CLI Event)

		/// <summary>
		/// Used to raise the "Disconnected" event.
		/// </summary>
		[System.Runtime.CompilerServices.SpecialName]
		public virtual void raise_Disconnected(Object sender, EventArgs e) {
			// The field is copied to a local first, so a handler removed on another thread between
			// the check and the call cannot lead to invoking null.
			EventHandler tmpDisconnected = m_disconnected;
			if (tmpDisconnected != null) {
				tmpDisconnected(sender, e);
			}
		}

		/// <summary>
		/// Get connection information.
		/// </summary>
		public virtual LiveConnectionInfo ConnectionInfo {
			get {
				return m_connectionInfo;
			}
		}

		/// <summary>
		/// Get the root group for this connection.
		/// </summary>
		public virtual ILiveGroup RootGroup {
			get {
				return m_rootGroup;
			}
		}

		/// <summary>
		/// Does any pending socket I/O.
		/// </summary>
		public virtual void Update() {
			// Returns quietly instead of throwing when there is no connection.
			if (!IsConnected) {
				return;
			}

			NativeMethods.ThrowForResult(NativeMethods.liveClientUpdate(m_connection));
		}

		/// <summary>
		/// Get the default TCP connection port on which the LiveConnection Server is listening. This default applies to all PS3HOST's.
		/// </summary>
		public virtual int GetDefaultTcpPort() {
			return TcpDefaultPort;
		}
		#endregion

		/// <summary>
		/// Look up a node in our map if it exists, else create a new one.
		/// </summary>
		internal unsafe LiveNode LookupOrCreateNode(uint handle, uint size) {
			LiveNode result = null;
			string name = null;

			// This lookup keeps node identity stable per handle. The name is fetched and a node
			// built only the first time a handle is seen; later calls return the cached node and
			// ignore size.
			if (!m_nodeMap.TryGetValue(handle, out result)) {
				// get node name
				NativeMethods.liveClientGetNodeName(handle, m_nameBuffer, m_nameBufferLength, null);
				name = new String(m_nameBuffer);

				// wasn't in our node map, so make a new one
				if (size == 0) {
					// group
					result = new LiveGroup(handle, this, name);
				} else {
					// item
					result = new LiveItem(handle, this, name, unchecked((int) size));
				}
				// The unchecked cast wraps sizes above int.MaxValue, so 0x80000000 becomes
				// -2147483648. For example, handle 7 with size 4 becomes a LiveItem of size 4 and
				// is stored here, and a later call for handle 7 returns that same item.
				m_nodeMap.Add(result.Handle, result);
			}
			return result;
		}

		/// <summary>
		/// Explicitly remove a node from the map.
		/// </summary>
		internal void RemoveNodeFromNodeMap(LiveNode node) {
			// Cleanup runs before removal, so the next lookup of this handle creates a new node
			// instead of returning the cleaned one.
			node.Cleanup();
			m_nodeMap.Remove(node.Handle);
		}

		/// <summary>
		/// static function called when liveClientDisconnect is called.
		/// </summary>
		private static unsafe void ConnectionCallback(uint connection, global::LiveConnectionInfo* info) {
			EventHandler e;
			LiveConnection obj;

			// look up our object in our static map.
			if (!s_connectionMap.TryGetValue(connection, out obj)) {
				// Handles missing from the map are ignored, which is why the map must keep every
				// connection native code may still report.
				return;
			}
			// Get a ref to the event we called for this liveconnection instance. (We just call the object's own raise event function.)
			e = obj.m_disconnected;
			// Call the object's Disconnected event.
			if (e != null) {
				// The sender is the connection object and the event args are null rather than
				// EventArgs.Empty, so handlers must not dereference their second argument.
				e(obj, null);
			}
		}
	} // class LiveConnection

} // namespace Belravel.Live.Client
