/*
 * LiveGroup wraps a native group handle and turns native watch notifications into ChildCreated and
 * ChildDestroyed events. The first subscriber to either event registers a native watch, passing a
 * delegate that a GCHandle keeps alive. The native side then calls WatchCallback, which resolves
 * the child through the owning LiveConnection and raises the matching event. Cleanup drops the
 * handlers and frees the GCHandle, which also makes IsValid return false.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace Belravel.Live.Client
{
    internal class LiveGroup : LiveNode, ILiveGroup
    {
        /// <summary>
        /// The lock on this serializes add and remove. The native watch is registered only when the
        /// handler list is still null. Combine runs after ThrowForResult, so a failed registration
        /// leaves the handler unsubscribed.
        /// </summary>
        public virtual event EventHandler<LiveGroupEventArgs> ChildCreated
        {
            add
            {
                lock (this)
                {
                    if (this.m_childCreated == null)
                    {
                        NativeMethods.ThrowForResult(NativeMethods.liveClientWatchGroup(this.Handle, 1, this.m_watchDelegate));
                    }
                    this.m_childCreated = (EventHandler<LiveGroupEventArgs>)Delegate.Combine(this.m_childCreated, value);
                }
            }
            remove
            {
                lock (this)
                {
                    // Remove returns null when the last handler goes, including when the list was
                    // already null. In that case the native watch is unregistered.
                    this.m_childCreated = (EventHandler<LiveGroupEventArgs>)Delegate.Remove(this.m_childCreated, value);
                    if (this.m_childCreated == null)
                    {
                        NativeMethods.ThrowForResult(NativeMethods.liveClientUnwatchGroup(this.Handle, 1));
                    }
                }
            }
        }

        [SpecialName]
        public virtual void raise_ChildCreated(object sender, LiveGroupEventArgs e)
        {
            // The handler list is copied to a local first, so a concurrent remove between the null
            // check and the call cannot null it out.
            EventHandler<LiveGroupEventArgs> handler = this.m_childCreated;
            if (handler != null)
            {
                handler(sender, e);
            }
        }

        public virtual event EventHandler<LiveGroupEventArgs> ChildDestroyed
        {
            add
            {
                lock (this)
                {
                    // Registration works as in ChildCreated and passes the same arguments to
                    // liveClientWatchGroup.
                    if (this.m_childDestroyed == null)
                    {
                        NativeMethods.ThrowForResult(NativeMethods.liveClientWatchGroup(this.Handle, 1, this.m_watchDelegate));
                    }
                    this.m_childDestroyed = (EventHandler<LiveGroupEventArgs>)Delegate.Combine(this.m_childDestroyed, value);
                }
            }
            remove
            {
                lock (this) this.m_childDestroyed = (EventHandler<LiveGroupEventArgs>)Delegate.Remove(this.m_childDestroyed, value);
            }
        }

        [SpecialName]
        public virtual void raise_ChildDestroyed(object sender, LiveGroupEventArgs e)
        {
            EventHandler<LiveGroupEventArgs> handler = this.m_childDestroyed;
            if (handler != null)
            {
                handler(sender, e);
            }
        }

        public virtual unsafe ReadOnlyCollection<ILiveNode> GetChildren()
        {
            // The enumerator is disposed once the collection has wrapped the list that Enumerate
            // returned.
            using (Enumerator enumerator = new Enumerator())
            {
                return new ReadOnlyCollection<ILiveNode>(enumerator.Enumerate(this));
            }
        }

        public override bool IsValid
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get
            {
                // This is true from construction until Cleanup frees the handle.
                return this.m_watchDelegateHandle.IsAllocated;
            }
        }

        internal unsafe LiveGroup(uint handle, LiveConnection owner, string name)
        : base(handle, owner, name)
        {
            this.m_watchDelegate = new LiveGroup.WatchDelegate(this.WatchCallback);
            // The GCHandle stops the garbage collector from reclaiming the delegate while native
            // code may still call it.
            this.m_watchDelegateHandle = GCHandle.Alloc(this.m_watchDelegate);
        }

        private unsafe void RunFinalizer()
        {
            this.Cleanup();
        }

        internal override void Cleanup()
        {
            this.m_childCreated = null;
            this.m_childDestroyed = null;
            this.m_watchDelegate = null;
            // The IsAllocated check makes a second Cleanup call skip Free.
            if (this.m_watchDelegateHandle.IsAllocated)
            {
                this.m_watchDelegateHandle.Free();
            }
            GC.SuppressFinalize(this);
        }

        private unsafe void WatchCallback(LiveClientWatchGroupArgs* args)
        {
            LiveNode childNode;
            LiveConnection liveConnection = (LiveConnection)this.Connection;
            // Any action other than Create is handled as destruction.
            if (args->action == LiveAction.Create)
            {
                childNode = liveConnection.LookupOrCreateNode(args->childHandle, args->childType);
                this.raise_ChildCreated(this, new LiveGroupEventArgs(childNode));
            }
            else
            {
                childNode = liveConnection.LookupOrCreateNode(args->childHandle, args->childType);
                // ChildDestroyed is raised before the node leaves the connection's map and is
                // cleaned up, so handlers still see a live node.
                this.raise_ChildDestroyed(this, new LiveGroupEventArgs(childNode));
                liveConnection.RemoveNodeFromNodeMap(childNode);
                childNode.Cleanup();
            }
        }

        protected virtual unsafe void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
        {
            // Only the finalizer path (disposing false) runs Cleanup.
            if (!disposing)
            {
                this.RunFinalizer();
            }
        }

        /// <summary>
        /// The native callback signature receives a pointer to the watch arguments.
        /// </summary>
        private unsafe delegate void WatchDelegate(LiveClientWatchGroupArgs* args);

        private unsafe LiveGroup.WatchDelegate m_watchDelegate;

        private GCHandle m_watchDelegateHandle;

        private EventHandler<LiveGroupEventArgs> m_childCreated;

        private EventHandler<LiveGroupEventArgs> m_childDestroyed;
    }
}
