/*
 * Turns native enumeration callbacks into a managed list of nodes. Each call to EnumerateCallback
 * passes a native handle and size to the connection's LookupOrCreateNode and appends the returned
 * node to m_list. The constructor creates the callback delegate and holds it in a GCHandle so the
 * garbage collector does not reclaim it while native code may still call it. Dispose or the
 * finalizer later frees that handle.
 */
using System;
using System.Runtime.InteropServices;
using System.Collections.Generic;

namespace Belravel.Live.Client {
	/// <summary>
	///	An internal class that provides a way to enumerate a group's nodes.
	///</summary>
	internal class Enumerator : IDisposable {
		private ILiveConnection m_connection;
		private IList<ILiveNode> m_list;

		// Declare a callback function pointer for liveClientEnumerate.
		private unsafe delegate uint EnumerateDelegate(LiveClientEnumerateArgs* args);

		// Pin our callback for the lifetime of the enumerator object. We free it when the object is disposed or finalized.
		private EnumerateDelegate m_delegate;
		GCHandle m_delegateHandle;

		/// <summary>
		///	Construct a new enumerator.
		///</summary>
		public unsafe Enumerator() {
			// Create a delegate to our callback and pin it.
			m_delegate = new EnumerateDelegate(this.EnumerateCallback);
			// A normal GCHandle keeps the delegate reachable even when nothing else in managed
			// code refers to it. It is released once, in CleanupUnmanaged.
			m_delegateHandle = GCHandle.Alloc(m_delegate);
		}

		~Enumerator() {
			Dispose(false);
		}

		/// <summary>
		/// Release the Enumerator's managed and unmanaged resources.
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
			// Free the pinned enumerate delegate we allocated in our constructor.
			m_delegateHandle.Free();
		}

		/// <summary>
		/// Release the object's resources. Used for implementing the IDisposable interface.
		/// </summary>
		public void Dispose() {
			Dispose(true);
			// Tell .NET not to call the finalizer since we've already cleaned up our resources.
			GC.SuppressFinalize(this);
		}

		/// <summary>
		///	Enumerate the children of a group.
		///</summary>
		public IList<ILiveNode> Enumerate(LiveGroup group) {
			m_connection = group.Connection;
			m_list = new List<ILiveNode>();
			NativeMethods.ThrowForResult(NativeMethods.liveClientEnumerate(group.Handle, m_delegate));
			return m_list;
		}

		private unsafe uint EnumerateCallback(LiveClientEnumerateArgs* args) {
			// look up the node in the connection's node map.
			LiveConnection liveConnection = (LiveConnection)m_connection;
			// A size of 0 yields a group and any other size yields an item. A handle already in
			// the map returns the existing object, so repeated enumerations of the same group give
			// the same node instances.
			LiveNode node = liveConnection.LookupOrCreateNode(args->handle, args->size);

			// Add it to our list.
			m_list.Add(node);

			return /* CONTINUE */ 1;
		}
	}
} // namespace Belravel.Live.Client
