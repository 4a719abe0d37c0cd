/*
 * Tests raw byte access on untyped items: partial and whole sends, reading between two
 * connections, argument checks and dirty events. A change made on one connection shows up on
 * another only after Update is called on the other, so every cross-connection check waits through
 * LiveTarget.UpdateUntil. The item under test is always the first child of the root group.
 */
using System;
using System.Collections.Generic;
using Xunit;

namespace Belravel.Live.Client.Tests
{
	public class DataTests
	{
		private static ILiveItem Item (ILiveConnection connection)
		{
			return (ILiveItem)connection.RootGroup.GetChildren ()[0];
		}

		[Fact]
		public void SendsAndReceivesAtOffsetsAndWhole ()
		{
			using (LiveTarget target = new LiveTarget ("item /y 16"))
			{
				ILiveConnection writer = target.Connect (), reader = target.Connect ();
				// Only the first 3 bytes of the buffer are written, at offsets 4 to 6; the 10 lies
				// beyond size and is not sent.
				Item (writer).Send (4, new byte[] { 7, 8, 9, 10 }, 3, true);

				byte[] buffer = new byte[3];
				ILiveItem item = Item (reader);
				Assert.True (LiveTarget.UpdateUntil (() => item.Receive ()[4] == 7, reader));
				item.Receive (4, buffer, 3);
				Assert.Equal (new byte[] { 7, 8, 9 }, buffer);
				byte[] whole = new byte[16];
				whole[4] = 7; whole[5] = 8; whole[6] = 9;
				// A whole receive returns all 16 bytes, and bytes that were never written read as
				// zero.
				Assert.Equal (whole, item.Receive ());

				whole[15] = 1;
				// Here the send is made on the reading connection itself, and the next line reads
				// it back with no Update in between.
				item.Send (whole, false);
				Assert.Equal (whole, item.Receive ());
			}
		}

		[Fact]
		public void SendAndReceiveRejectBadArguments ()
		{
			using (LiveTarget target = new LiveTarget ("item /y 16"))
			{
				ILiveItem item = Item (target.Connect ());
				byte[] buffer = new byte[4];

				// Both delegates take the same argument order, so each check runs once for Receive
				// and once for Send.
				foreach (Action<int, byte[], int> call in new Action<int, byte[], int>[] { item.Receive, (o, b, s) => item.Send (o, b, s, true) })
				{
					Assert.Equal ("serverOffset", Assert.Throws<ArgumentOutOfRangeException> (() => call (-1, buffer, 1)).ParamName);
					Assert.Equal ("buffer", Assert.Throws<ArgumentNullException> (() => call (0, null, 1)).ParamName);
					Assert.Equal ("size", Assert.Throws<ArgumentOutOfRangeException> (() => call (0, buffer, -1)).ParamName);
					// A size of 5 exceeds the 4-byte buffer even though the item has room.
					Assert.Equal ("size", Assert.Throws<ArgumentOutOfRangeException> (() => call (0, buffer, 5)).ParamName);
					// Offset 13 plus size 4 reaches byte 17, past the 16-byte item. The error
					// names the item.
					Assert.Contains ("not within item \"y\"", Assert.Throws<LiveInvalidArgumentException> (() => call (13, buffer, 4)).Message);
				}
				// Offset 12 plus size 4 ends exactly at byte 16, so this call succeeds.
				item.Receive (12, buffer, 4);
			}
		}

		[Fact]
		public void WatchesChangedData ()
		{
			using (LiveTarget target = new LiveTarget ("item /y 4"))
			{
				ILiveConnection connection = target.Connect (), other = target.Connect ();
				ILiveItem item = Item (connection);
				List<byte[]> dirtied = new List<byte[]> (), withData = new List<byte[]> ();
				EventHandler<LiveItemEventArgs> onDirtied = (sender, e) => dirtied.Add (e.Data);
				EventHandler<LiveItemEventArgs> onData = (sender, e) => withData.Add (e.Data);
				item.ItemDirtied += onDirtied;
				item.ItemDirtiedWithData += onData;

				target.Send ("set /y 01020304");
				Assert.True (LiveTarget.UpdateUntil (() => withData.Count == 1 && dirtied.Count == 1, connection));
				// ItemDirtied carries no data, while ItemDirtiedWithData carries the item's new
				// bytes.
				Assert.Null (dirtied[0]);
				Assert.Equal (new byte[] { 1, 2, 3, 4 }, withData[0]);

				Item (other).Send (0, new byte[] { 5 }, 1, false);
				Item (other).Send (1, new byte[] { 6 }, 1, true);
				Assert.True (LiveTarget.UpdateUntil (() => withData.Count == 2, connection));
				// The two single-byte sends from the other connection land on top of 1, 2, 3, 4,
				// giving 5, 6, 3, 4.
				Assert.Equal (new byte[] { 5, 6, 3, 4 }, withData[1]);
				Assert.Equal (2, dirtied.Count);

				item.ItemDirtied -= onDirtied;
				item.ItemDirtiedWithData -= onData;
				// Once both handlers are removed, this change still reaches the item, but neither
				// list grows.
				target.Send ("set /y 09");
				Assert.True (LiveTarget.UpdateUntil (() => item.Receive ()[0] == 9, connection));
				Assert.Equal (2, dirtied.Count);
				Assert.Equal (2, withData.Count);
			}
		}
	}
}
