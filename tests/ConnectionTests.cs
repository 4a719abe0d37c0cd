/*
 * Checks connection behavior end to end over loopback TCP. Some tests use the LiveTarget helper;
 * others stand up a bare TcpListener to act as a device that refuses connections or answers
 * slowly. The tests cover a full connect and disconnect, the exact native error text on refusal,
 * and connecting while another thread forces garbage collections. They also cover the unsupported
 * target kind and Disconnected events raised locally or by polling after the device quits.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Xunit;

namespace Belravel.Live.Client.Tests
{
	public class ConnectionTests
	{
		[Fact]
		public void ConnectsOverTcpAndDisconnects ()
		{
			using (LiveTarget target = new LiveTarget ("group /a"))
			{
				ILiveConnection connection = LiveClient.CreateConnection ();
				connection.Connect ("127.0.0.1", target.Port, "the tool's description");

				Assert.True (connection.IsConnected);
				Assert.Equal ("127.0.0.1", connection.ConnectionInfo.HostName);
				Assert.Equal (target.Port, connection.ConnectionInfo.Port);
				Assert.Equal (1338, connection.GetDefaultTcpPort ());
				Assert.NotNull (connection.RootGroup);
				Assert.True (target.Printed ("the tool's description"));

				connection.Disconnect ();
				Assert.False (connection.IsConnected);
			}
		}

		[Fact]
		public void ConnectingWhereNothingListensThrowsTheNativeMessage ()
		{
			// Binding to port 0 lets the OS pick a free port. Stopping the listener right away
			// leaves nothing listening there.
			TcpListener listener = new TcpListener (IPAddress.Loopback, 0);
			listener.Start ();
			int port = ((IPEndPoint)listener.LocalEndpoint).Port;
			listener.Stop ();

			LiveCouldNotConnectException e = Assert.Throws<LiveCouldNotConnectException> (
				() => LiveClient.CreateConnection ().Connect ("127.0.0.1", port, "nobody"));
			Assert.Equal ("could not connect to 127.0.0.1:" + port + ": Connection refused", e.Message);
		}

		[Fact]
		public void ConnectsWhileGarbageIsCollectedDuringTheWaitForTheTree ()
		{
			TcpListener listener = new TcpListener (IPAddress.Loopback, 0);
			listener.Start ();
			// A fake device that reads the client's first line, stalls one second, then answers
			// "ready". The connect call is therefore still waiting while collections run.
			Thread device = new Thread (() =>
			{
				using (TcpClient client = listener.AcceptTcpClient ())
				using (StreamReader reader = new StreamReader (client.GetStream ()))
				{
					reader.ReadLine ();
					Thread.Sleep (1000);
					byte[] ready = Encoding.ASCII.GetBytes ("ready\n");
					client.GetStream ().Write (ready, 0, ready.Length);
					reader.ReadLine ();
				}
			});
			bool connecting = true;
			Thread collector = new Thread (() =>
			{
				while (connecting)
				{
					GC.KeepAlive (new byte[100000]);
					// Forced collections with fresh allocations give the GC every chance to move
					// or collect anything passed to native code and not held.
					GC.Collect ();
				}
			});
			device.Start ();
			collector.Start ();
			try
			{
				ILiveConnection connection = LiveClient.CreateConnection ();
				connection.Connect ("127.0.0.1", ((IPEndPoint)listener.LocalEndpoint).Port, "collecting");
				Assert.True (connection.IsConnected);
				connection.Disconnect ();
			}
			finally
			{
				connecting = false;
				collector.Join ();
				device.Join ();
				listener.Stop ();
			}
		}

		[Fact]
		public void ConnectingToADeci3TargetIsUnsupported ()
		{
			Assert.Throws<LiveUnsupportedInConfigurationException> (() => LiveClient.CreateConnection ().Connect ((IPs3Target)null));
		}

		[Fact]
		public void DisconnectedIsRaisedByDisconnectAndWhenTheDeviceHasGone ()
		{
			using (LiveTarget target = new LiveTarget ())
			{
				ILiveConnection first = target.Connect ();
				ILiveConnection second = target.Connect ();
				int firstRaised = 0, secondRaised = 0;
				first.Disconnected += (sender, e) => firstRaised++;
				second.Disconnected += (sender, e) => secondRaised++;

				first.Disconnect ();
				Assert.Equal (1, firstRaised);

				target.Send ("quit");
				// The device's departure is only seen while second is being updated, so the test
				// polls it until the handler has run.
				Assert.True (LiveTarget.UpdateUntil (() => secondRaised > 0, second));
				Assert.Equal (1, secondRaised);
				Assert.Throws<LiveNotConnectedException> (() => second.Update ());
				second.Disconnect ();
				// A second Disconnect after the loss raises nothing more.
				Assert.Equal (1, secondRaised);
			}
		}
	}
}
