using System;
using Belravel.Live.Client.Typed;

namespace Belravel.Live.Client {
	/// <summary>
	/// The way in to the live client: connections, typed items and the primitive types.
	/// </summary>
	public static class LiveClient {
		private static readonly LivePrimitiveTypes s_primitiveTypes = new LivePrimitiveTypes();

		/// <summary>
		/// Create a new connection that is not connected yet.
		/// </summary>
		public static ILiveConnection CreateConnection() {
			return new LiveConnection();
		}

		/// <summary>
		/// Attempt to decorate an item with its type.
		/// </summary>
		/// <returns><c>true</c> if the item has a type and was decorated.</returns>
		public static bool TryDecorate(ILiveItem item, out ILiveTypedItem typedItem) {
			return LiveTypedItem.TryDecorate(item, out typedItem);
		}

		/// <summary>
		/// The primitive types.
		/// </summary>
		public static ILivePrimitiveTypes PrimitiveTypes {
			get { return s_primitiveTypes; }
		}
	}
}
