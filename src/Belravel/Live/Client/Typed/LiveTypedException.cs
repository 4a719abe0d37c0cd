using System;

namespace Belravel.Live.Client.Typed
{
	/// <summary>
	/// An error in mapping a typed item or its fields.
	/// </summary>
	public class LiveTypedException : Exception
	{
		/// <summary>
		/// The message of the last native typed error.
		/// </summary>
		internal static String s_errorMsg;

		/// <summary>
		/// Construct the exception with a message.
		/// </summary>
		public LiveTypedException (String message)
			: base (message)
		{
		}

		/// <summary>
		/// Construct the exception with a message and the exception that caused it.
		/// </summary>
		public LiveTypedException (String message, Exception innerException)
			: base (message, innerException)
		{
		}
	}
}
