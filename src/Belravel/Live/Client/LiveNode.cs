using System;

namespace Belravel.Live.Client
{
    /// <summary>
    /// A LiveObjects node owned by a LiveConnection.
    /// </summary>
    internal abstract class LiveNode : ILiveNode
    {
        private UInt32 m_handle;
        private LiveConnection m_owner;
        private String m_name;

        internal LiveNode(UInt32 handle, LiveConnection owner, String name)
        {
            m_handle = handle;
            m_owner = owner;
            m_name = name;
        }

        public abstract Boolean IsValid
        {
            get;
        }

        internal abstract void Cleanup();

        /// <summary>
        /// The name of the node.
        /// </summary>
        public virtual String Name
        {
            get { return m_name; }
        }

        /// <summary>
        /// The LiveConnection that owns this node.
        /// </summary>
        public virtual ILiveConnection Connection
        {
            get { return m_owner; }
        }

        /// <summary>
        /// The handle to the node.
        /// </summary>
        public virtual UInt32 Handle
        {
            get { return m_handle; }
        }

    }
}
