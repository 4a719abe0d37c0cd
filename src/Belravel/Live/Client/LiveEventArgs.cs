using System;

namespace Belravel.Live.Client {
	/// <summary>
	/// Data of a group's ChildCreated and ChildDestroyed events.
	/// </summary>
	public class LiveGroupEventArgs : EventArgs {
		private ILiveNode m_node;

		/// <summary>
		/// Construct the event data for a child node.
		/// </summary>
		public LiveGroupEventArgs(ILiveNode node) {
			m_node = node;
		}

		/// <summary>
		/// The child that was created or destroyed.
		/// </summary>
		public ILiveNode Node {
			get { return m_node; }
		}
	}

	/// <summary>
	/// Data of an item's ItemDirtied and ItemDirtiedWithData events.
	/// </summary>
	public class LiveItemEventArgs : EventArgs {
		private ILiveItem m_item;
		private byte[] m_data;

		/// <summary>
		/// Construct the event data for an item and, for ItemDirtiedWithData, a copy of its data.
		/// </summary>
		public LiveItemEventArgs(ILiveItem item, byte[] data) {
			m_item = item;
			m_data = data;
		}

		/// <summary>
		/// The item that changed.
		/// </summary>
		public ILiveItem Item {
			get { return m_item; }
		}

		/// <summary>
		/// A copy of the item's data for ItemDirtiedWithData; null for ItemDirtied.
		/// </summary>
		public byte[] Data {
			get { return m_data; }
		}
	}
}
