using System;

namespace Belravel.Live.Client.Typed
{
	/// <summary>
	/// Data of a typed item's TypedItemDirtiedWithData event.
	/// </summary>
	public class LiveTypedItemEventArgs : EventArgs
	{
		private ILiveTypedItem m_item;
		private byte[] m_data;

		/// <summary>
		/// Construct the event data for a typed item and a copy of its data.
		/// </summary>
		public LiveTypedItemEventArgs (ILiveTypedItem item, byte[] data)
		{
			m_item = item;
			m_data = data;
		}

		/// <summary>
		/// The item that changed.
		/// </summary>
		public ILiveTypedItem Item
		{
			get { return m_item; }
		}

		/// <summary>
		/// A copy of the item's data.
		/// </summary>
		public byte[] Data
		{
			get { return m_data; }
		}
	}
}
