using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace Belravel.Live.Client {
	internal partial class LiveConnection {
		// Declare a delegate for the native error callback.
		private unsafe delegate void ErrorDelegate(int result, sbyte* entryPoint, sbyte* message, void* userData);

		// Hang onto the error callback delegate while native code can call it.
		private static ErrorDelegate s_errorCallback;

		/// <summary>
		/// Set up the connection map and the disconnect callback, and initialize the native client
		/// with its error callback.
		/// </summary>
		static unsafe LiveConnection() {
			s_connectionMap = new Dictionary<uint, LiveConnection>();
			s_disconnected = new ConnectionDelegate(ConnectionCallback);
			s_disconnectedHandle = GCHandle.Alloc(s_disconnected);
			s_errorCallback = new ErrorDelegate(NativeMethods.StoreLiveErrorMessage);
			NativeMethods.liveClientSetErrorCallback(s_errorCallback, null);
			NativeMethods.ThrowForResult(NativeMethods.liveClientInitialize());
		}

		/// <summary>
		/// Connect to the PS3 or devkit on the specified hostname and port.
		/// </summary>
		/// <exception cref="Belravel.Live.Client.LiveException">Thrown if the connection fails</exception>
		/// <param name="hostname">PS3 hostname</param>
		/// <param name="port">PS3 TCP port number</param>
		/// <param name="description">Information describing this client</param>
		public virtual unsafe void Connect(String hostname, int port, String description) {
			LiveClientConnectionConfig config;
			global::LiveConnectionInfo info;
			uint connection;
			uint root;
			IntPtr nativeHostname = Marshal.StringToHGlobalAnsi(hostname);
			IntPtr nativeDescription = Marshal.StringToHGlobalAnsi(description);

			try {
				config.hostName = (sbyte*)nativeHostname;
				config.port = (uint)port;
				config.description = (sbyte*)nativeDescription;
				config.disconnectCallback = Marshal.GetFunctionPointerForDelegate(s_disconnected);
				NativeMethods.ThrowForResult(NativeMethods.liveClientConnect(&config, &connection));
			} finally {
				Marshal.FreeHGlobal(nativeHostname);
				Marshal.FreeHGlobal(nativeDescription);
			}

			m_connection = connection;
			s_connectionMap[connection] = this;
			m_nodeMap = new Dictionary<uint, LiveNode>();
			m_nameBufferLength = 256;
			m_nameBuffer = (sbyte*)NativeMethods.malloc(m_nameBufferLength);

			NativeMethods.ThrowForResult(NativeMethods.liveClientGetConnectionInfo(m_connection, &info));
			m_connectionInfo = new LiveConnectionInfo(&info);
			NativeMethods.ThrowForResult(NativeMethods.liveClientGetRootGroup(m_connection, &root));
			m_rootGroup = (LiveGroup)LookupOrCreateNode(root, 0);
		}

		/// <summary>
		/// Connect to the specified PS3 target over DECI3, which this build does not support.
		/// </summary>
		/// <exception cref="Belravel.Live.Client.LiveUnsupportedInConfigurationException">Always</exception>
		/// <param name="target">Specifies the PS3 target</param>
		/// <param name="description">Information describing this client</param>
		public virtual void Connect(IPs3Target target, String description) {
			throw new LiveUnsupportedInConfigurationException("DECI3 connections are not supported in this configuration.");
		}

		/// <summary>
		/// True while connected.
		/// </summary>
		public virtual Boolean IsConnected {
			get { return m_connection != 0; }
		}
	}
}
