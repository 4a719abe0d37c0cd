using System;

namespace Belravel.Live.Client {
	/// <summary>
	/// The remote's address as connected.
	/// </summary>
	public struct LiveConnectionInfo {
		private String m_hostName;
		private int m_port;

		internal unsafe LiveConnectionInfo(global::LiveConnectionInfo* info) {
			m_hostName = new String(info->hostName);
			m_port = (int)info->port;
		}

		/// <summary>
		/// The host name as connected.
		/// </summary>
		public String HostName {
			get { return m_hostName; }
		}

		/// <summary>
		/// The TCP port as connected.
		/// </summary>
		public int Port {
			get { return m_port; }
		}
	}
}
