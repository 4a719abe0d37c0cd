using System;
using System.Collections.ObjectModel;

namespace Belravel.Live.Client {
	/// <summary>
	/// A node of the live data tree: a group or an item.
	/// </summary>
	public interface ILiveNode {
		/// <summary>
		/// The name of the node.
		/// </summary>
		String Name { get; }

		/// <summary>
		/// The connection that owns this node.
		/// </summary>
		ILiveConnection Connection { get; }

		/// <summary>
		/// False once the node was destroyed or its connection closed.
		/// </summary>
		bool IsValid { get; }
	}

	/// <summary>
	/// A node that holds other nodes.
	/// </summary>
	public interface ILiveGroup : ILiveNode {
		/// <summary>
		/// Raised by Update when a child is created under this group.
		/// </summary>
		event EventHandler<LiveGroupEventArgs> ChildCreated;

		/// <summary>
		/// Raised by Update when a child of this group is destroyed.
		/// </summary>
		event EventHandler<LiveGroupEventArgs> ChildDestroyed;

		/// <summary>
		/// The group's children as they are now.
		/// </summary>
		ReadOnlyCollection<ILiveNode> GetChildren();
	}

	/// <summary>
	/// A node that holds data.
	/// </summary>
	public interface ILiveItem : ILiveNode {
		/// <summary>
		/// Raised by Update when the item's data changed.
		/// </summary>
		event EventHandler<LiveItemEventArgs> ItemDirtied;

		/// <summary>
		/// Raised by Update when the item's data changed, with a copy of the data.
		/// </summary>
		event EventHandler<LiveItemEventArgs> ItemDirtiedWithData;

		/// <summary>
		/// The size of the item's data in bytes.
		/// </summary>
		int Size { get; }

		/// <summary>
		/// Write size bytes of buffer to the item, starting at serverOffset.
		/// </summary>
		void Send(int serverOffset, byte[] buffer, int size, bool dirtyOnServer);

		/// <summary>
		/// Write the whole item from buffer.
		/// </summary>
		void Send(byte[] buffer, bool dirtyOnServer);

		/// <summary>
		/// Read size bytes of the item, starting at serverOffset, into buffer.
		/// </summary>
		void Receive(int serverOffset, byte[] buffer, int size);

		/// <summary>
		/// Read the whole item.
		/// </summary>
		byte[] Receive();
	}

	/// <summary>
	/// An item that wraps another item.
	/// </summary>
	public interface ILiveItemDecorator : ILiveItem {
		/// <summary>
		/// The wrapped item.
		/// </summary>
		ILiveItem DecoratedItem { get; }
	}

	/// <summary>
	/// A connection to the program on a devkit.
	/// </summary>
	public interface ILiveConnection {
		/// <summary>
		/// Connect to a PS3 target.
		/// </summary>
		void Connect(IPs3Target target);

		/// <summary>
		/// Connect over TCP.
		/// </summary>
		void Connect(String hostname, int port);

		/// <summary>
		/// Connect over TCP with a description of this client.
		/// </summary>
		void Connect(String hostname, int port, String description);

		/// <summary>
		/// Close the connection.
		/// </summary>
		void Disconnect();

		/// <summary>
		/// Raised when the connection is closed or lost.
		/// </summary>
		event EventHandler Disconnected;

		/// <summary>
		/// The remote's address as connected.
		/// </summary>
		LiveConnectionInfo ConnectionInfo { get; }

		/// <summary>
		/// The root of the live data tree.
		/// </summary>
		ILiveGroup RootGroup { get; }

		/// <summary>
		/// True while connected.
		/// </summary>
		bool IsConnected { get; }

		/// <summary>
		/// Take what the target sent and raise the matching events.
		/// </summary>
		void Update();

		/// <summary>
		/// The default TCP port of the target.
		/// </summary>
		int GetDefaultTcpPort();
	}

	/// <summary>
	/// A PS3 target reached over DECI3.
	/// </summary>
	public interface IPs3Target {
	}

	/// <summary>
	/// A Vita target.
	/// </summary>
	public interface IVitaTarget {
		/// <summary>
		/// The target's name.
		/// </summary>
		String Name { get; set; }
	}

	/// <summary>
	/// Manages the Vita targets.
	/// </summary>
	public interface IVitaTargetManager {
	}
}
