using System;

namespace Belravel.Live.Client {
	/// <summary>
	/// An error reported by the native live client.
	/// </summary>
	public class LiveException : Exception {
		/// <summary>
		/// The message of the last native error, set by the native error callback.
		/// </summary>
		internal static String s_errorMsg;

		/// <summary>
		/// Construct the exception with a message.
		/// </summary>
		public LiveException(String message) : base(message) {
		}
	}

	/// <summary>
	/// The native result Uninitialized.
	/// </summary>
	public class LiveUninitializedException : LiveException {
		/// <summary>
		/// Construct the exception with a message.
		/// </summary>
		public LiveUninitializedException(String message) : base(message) {
		}
	}

	/// <summary>
	/// The native result AlreadyInitialized.
	/// </summary>
	public class LiveAlreadyInitializedException : LiveException {
		/// <summary>
		/// Construct the exception with a message.
		/// </summary>
		public LiveAlreadyInitializedException(String message) : base(message) {
		}
	}

	/// <summary>
	/// The native result InvalidArgument.
	/// </summary>
	public class LiveInvalidArgumentException : LiveException {
		/// <summary>
		/// Construct the exception with a message.
		/// </summary>
		public LiveInvalidArgumentException(String message) : base(message) {
		}
	}

	/// <summary>
	/// The native result InvalidNodeName.
	/// </summary>
	public class LiveInvalidNodeNameException : LiveException {
		/// <summary>
		/// Construct the exception with a message.
		/// </summary>
		public LiveInvalidNodeNameException(String message) : base(message) {
		}
	}

	/// <summary>
	/// The native result DuplicateNodeName.
	/// </summary>
	public class LiveDuplicateNodeNameException : LiveException {
		/// <summary>
		/// Construct the exception with a message.
		/// </summary>
		public LiveDuplicateNodeNameException(String message) : base(message) {
		}
	}

	/// <summary>
	/// The native result NodeDeleted.
	/// </summary>
	public class LiveNodeDeletedException : LiveException {
		/// <summary>
		/// Construct the exception with a message.
		/// </summary>
		public LiveNodeDeletedException(String message) : base(message) {
		}
	}

	/// <summary>
	/// The native result InsufficientCapacity.
	/// </summary>
	public class LiveInsufficientCapacityException : LiveException {
		/// <summary>
		/// Construct the exception with a message.
		/// </summary>
		public LiveInsufficientCapacityException(String message) : base(message) {
		}
	}

	/// <summary>
	/// The native result CouldNotConnect.
	/// </summary>
	public class LiveCouldNotConnectException : LiveException {
		/// <summary>
		/// Construct the exception with a message.
		/// </summary>
		public LiveCouldNotConnectException(String message) : base(message) {
		}
	}

	/// <summary>
	/// The native result NotConnected.
	/// </summary>
	public class LiveNotConnectedException : LiveException {
		/// <summary>
		/// Construct the exception with a message.
		/// </summary>
		public LiveNotConnectedException(String message) : base(message) {
		}
	}

	/// <summary>
	/// The native result OutOfMemory.
	/// </summary>
	public class LiveOutOfMemoryException : LiveException {
		/// <summary>
		/// Construct the exception with a message.
		/// </summary>
		public LiveOutOfMemoryException(String message) : base(message) {
		}
	}

	/// <summary>
	/// The native result InternalError.
	/// </summary>
	public class LiveInternalErrorException : LiveException {
		/// <summary>
		/// Construct the exception with a message.
		/// </summary>
		public LiveInternalErrorException(String message) : base(message) {
		}
	}

	/// <summary>
	/// The native result UnsupportedInConfiguration.
	/// </summary>
	public class LiveUnsupportedInConfigurationException : LiveException {
		/// <summary>
		/// Construct the exception with a message.
		/// </summary>
		public LiveUnsupportedInConfigurationException(String message) : base(message) {
		}
	}
}
