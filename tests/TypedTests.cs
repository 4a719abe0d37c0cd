/*
 * Tests typed access to items whose types are declared in the tree. Decorating an item adds its
 * type and named fields. Whole values can be mapped into or out of structs and classes by field
 * name, by offsets, or as raw bytes. Targets whose fields are missing or mistyped are rejected
 * with LiveTypedException. Single fields and array fields can be read and written, and a typed
 * dirty event is raised. Decorate asserts that decoration succeeds, so it may only be used on
 * typed items.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Belravel.Live.Client.Typed;
using Xunit;

#pragma warning disable 0649 // the structs are filled by the library

namespace Belravel.Live.Client.Tests
{
	public class TypedTests
	{
		/// <summary>
		/// PlayerStatus spans 2 + 2 + 4 = 8 bytes and Profile spans 16 × 1 + 3 × 2 = 22. The /raw
		/// item has only a size, so it cannot be decorated.
		/// </summary>
		internal static readonly string[] s_tree =
		{
			"type PlayerStatus m_power:uint16 m_energy:uint16 m_funds:uint32",
			"type Profile m_name:char[16] m_scores:int16[3]",
			"item /status PlayerStatus",
			"item /profile Profile",
			"item /speed float",
			"item /raw 8",
		};

		internal struct PlayerStatus { public ushort m_power, m_energy; public uint m_funds; }
		/// <summary>
		/// Layout has the same field types and positions as PlayerStatus but different names, so
		/// only the Offsets and Raw methods can map it.
		/// </summary>
		internal struct Layout { public ushort a, b; public uint c; }
		/// <summary>
		/// This struct has no m_funds field.
		/// </summary>
		internal struct Lacking { public ushort m_power, m_energy; }
		/// <summary>
		/// Here m_funds is int where the type declares uint32.
		/// </summary>
		internal struct Mistyped { public ushort m_power, m_energy; public int m_funds; }
		/// <summary>
		/// Field b is short where the type has uint16 at that offset.
		/// </summary>
		internal struct Misplaced { public ushort a; public short b; public uint c; }
		internal class PlayerStatusClass { public ushort m_power, m_energy; public uint m_funds; }

		internal static ILiveTypedItem Decorate (ILiveConnection connection, int index)
		{
			ILiveTypedItem typed;
			Assert.True (LiveClient.TryDecorate ((ILiveItem)connection.RootGroup.GetChildren ()[index], out typed));
			return typed;
		}

		[Fact]
		public void DecoratesTypedItemsWithTheirTypes ()
		{
			using (LiveTarget target = new LiveTarget (s_tree))
			{
				ILiveConnection connection = target.Connect ();
				ILiveItem item = (ILiveItem)connection.RootGroup.GetChildren ()[0];
				ILiveTypedItem status;
				Assert.True (LiveClient.TryDecorate (item, out status));
				Assert.Same (item, status.DecoratedItem);
				Assert.Equal ("PlayerStatus", status.GetLiveType ().Name);
				Assert.Equal (8, status.GetLiveType ().Size);
				Assert.Equal (new[] { "m_power", "m_energy", "m_funds" }, new List<ILiveTypedItemField> (status.Fields).ConvertAll (f => f.Name));
				Assert.Same (LiveClient.PrimitiveTypes.UInt16, status.Fields[0].Primitive);
				Assert.Same (LiveClient.PrimitiveTypes.UInt32, status.Fields[2].Primitive);
				Assert.Same (status.Fields[2], status.Fields["m_funds"]);
				Assert.Equal (1, status.Fields["m_funds"].ArrayCount);
				Assert.Throws<LiveTypedException> (() => status.Fields["nope"]);

				ILiveTypedItem profile = Decorate (connection, 1);
				Assert.Equal ("Profile", profile.GetLiveType ().Name);
				Assert.Equal (22, profile.GetLiveType ().Size);
				Assert.Same (LiveClient.PrimitiveTypes.Char, profile.Fields["m_name"].Primitive);
				Assert.Equal (16, profile.Fields["m_name"].ArrayCount);
				Assert.Same (LiveClient.PrimitiveTypes.Int16, profile.Fields[1].Primitive);
				Assert.Equal (3, profile.Fields[1].ArrayCount);

				ILivePrimitiveType speed = Assert.IsAssignableFrom<ILivePrimitiveType> (Decorate (connection, 2).GetLiveType ());
				Assert.Equal (4, speed.Size);
				Assert.Equal ("float", speed.Name);

				ILiveTypedItem raw;
				// Decoration fails on the untyped item and sets the out value to null.
				Assert.False (LiveClient.TryDecorate ((ILiveItem)connection.RootGroup.GetChildren ()[3], out raw));
				Assert.Null (raw);
			}
		}

		[Fact]
		public void ReceivesIntoStructsAndClasses ()
		{
			using (LiveTarget target = new LiveTarget (s_tree))
			{
				// Read little-endian, these bytes give m_power 0x0102, m_energy 0x0304 and m_funds
				// 0x05060708.
				target.Send ("set /status 0201040308070605");
				target.Send ("set /speed 0000c03f");
				ILiveConnection connection = target.Connect ();
				ILiveTypedItem status = Decorate (connection, 0);
				// Both items are waited on, since the asserts below read both.
				Assert.True (LiveTarget.UpdateUntil (() => status.Receive ()[0] == 2 && Decorate (connection, 2).Receive ()[3] == 0x3f, connection));

				PlayerStatus s;
				// With no method given, fields are matched by name.
				status.ReceiveInto (out s);
				Assert.Equal (new PlayerStatus { m_power = 0x102, m_energy = 0x304, m_funds = 0x5060708 }, s);
				Layout l;
				status.ReceiveInto (out l, ResolveMethod.Offsets);
				Assert.Equal (new Layout { a = 0x102, b = 0x304, c = 0x5060708 }, l);
				status.ReceiveInto (out l, ResolveMethod.Raw);
				Assert.Equal (new Layout { a = 0x102, b = 0x304, c = 0x5060708 }, l);
				PlayerStatusClass o = new PlayerStatusClass ();
				// A class target is passed as an existing instance rather than as an out value.
				status.ReceiveInto (o);
				Assert.Equal (0x5060708u, o.m_funds);

				float speed;
				Decorate (connection, 2).ReceiveInto (out speed);
				Assert.Equal (1.5f, speed);
			}
		}

		[Fact]
		public void MappingChecksTheTarget ()
		{
			using (LiveTarget target = new LiveTarget (s_tree))
			{
				ILiveConnection connection = target.Connect ();
				ILiveTypedItem status = Decorate (connection, 0);
				Lacking lacking;
				Mistyped mistyped = default (Mistyped);
				Misplaced misplaced;
				int wrong = 0;
				Assert.Throws<LiveTypedException> (() => status.ReceiveInto (out lacking));
				Assert.Throws<LiveTypedException> (() => status.ReceiveInto (out mistyped));
				Assert.Throws<LiveTypedException> (() => status.SendFrom (ref mistyped, true));
				Assert.Throws<LiveTypedException> (() => status.ReceiveInto (out misplaced, ResolveMethod.Offsets));
				// A plain int cannot hold the 8-byte PlayerStatus.
				Assert.Throws<LiveTypedException> (() => status.ReceiveInto (out wrong));
				// The float item is rejected as an int target even though both are 4 bytes.
				Assert.Throws<LiveTypedException> (() => Decorate (connection, 2).ReceiveInto (out wrong));
				Assert.Throws<LiveTypedException> (() => Decorate (connection, 2).SendFrom (ref wrong, true));
			}
		}

		[Fact]
		public void SendsFromStructsAndClasses ()
		{
			using (LiveTarget target = new LiveTarget (s_tree))
			{
				ILiveConnection connection = target.Connect (), other = target.Connect ();
				ILiveTypedItem status = Decorate (connection, 0), seen = Decorate (other, 0);
				PlayerStatus s = new PlayerStatus { m_power = 1, m_energy = 2, m_funds = 3 };
				Layout l = new Layout { a = 4, b = 5, c = 6 };
				PlayerStatusClass o = new PlayerStatusClass { m_power = 10, m_energy = 11, m_funds = 12 };
				PlayerStatus received = default (PlayerStatus);

				Action[] sends =
				{
					() => status.SendFrom (ref s, true),
					() => status.SendFrom (ref l, ResolveMethod.Offsets, true),
					() => { l.c = 7; status.SendFrom (ref l, ResolveMethod.Raw, true); },
					() => status.SendFrom (o, true),
				};
				// This array runs parallel to sends. Raw carries the c = 7 set just before it, and
				// Offsets carries the 6 from l.c.
				uint[] funds = { 3, 6, 7, 12 };
				for (int i = 0; i < sends.Length; ++i)
				{
					sends[i] ();
					// The other connection's view is re-read until m_funds shows the value of the
					// send just made.
					Assert.True (LiveTarget.UpdateUntil (() => { seen.ReceiveInto (out received); return received.m_funds == funds[i]; }, other));
				}
				Assert.Equal (new PlayerStatus { m_power = 10, m_energy = 11, m_funds = 12 }, received);

				float speed = 2.5f;
				Decorate (connection, 2).SendFrom (ref speed, true);
				// The float is checked from the raw bytes on the other connection.
				Assert.True (LiveTarget.UpdateUntil (() => BitConverter.ToSingle (Decorate (other, 2).Receive (), 0) == 2.5f, other));
			}
		}

		[Fact]
		public void ReadsAndWritesFields ()
		{
			using (LiveTarget target = new LiveTarget (s_tree))
			{
				ILiveConnection connection = target.Connect ();
				ILiveTypedItem status = Decorate (connection, 0), profile = Decorate (connection, 1);

				status.Fields["m_funds"].Send<uint> (7, true);
				Assert.Equal (7u, status.Fields["m_funds"].ReceiveAs<uint> ());
				// The field lives at bytes 4 to 7, and the fields never written read as zero.
				Assert.Equal (new byte[] { 0, 0, 0, 0, 7, 0, 0, 0 }, status.Receive ());
				// Field access takes only the exact matching CLR type, so int is refused for a
				// uint32 field.
				Assert.Throws<LiveTypedException> (() => status.Fields["m_funds"].ReceiveAs<int> ());
				Assert.Throws<LiveTypedException> (() => status.Fields["m_funds"].Send<int> (1, true));

				ILiveTypedItemField name = profile.Fields["m_name"], scores = profile.Fields["m_scores"];
				name.SendString ("hero", true);
				Assert.Equal ("hero", name.ReceiveString ());
				// Nineteen characters do not fit the 16-char array. This throws
				// LiveInvalidArgumentException rather than a typed exception.
				Assert.Throws<LiveInvalidArgumentException> (() => name.SendString ("a name of seventeen", true));
				scores.SendArray (new short[] { -1, 2, 300 }, true);
				Assert.Equal (new short[] { -1, 2, 300 }, scores.ReceiveArrayAs<short> ());
				// ReceiveAs on an array field returns the first element.
				Assert.Equal ((short)-1, scores.ReceiveAs<short> ());
				Assert.Throws<LiveTypedException> (() => scores.ReceiveArrayAs<int> ());

				// Valid element indices run from 0 to 15 for this char[16] field.
				Assert.Throws<LiveTypedException> (() => name[16]);
				Assert.Throws<LiveTypedException> (() => name[-1]);
				Assert.Equal (3, name[3].Index);
				Assert.Same (name, name[3].ArrayField);
			}
		}

		[Fact]
		public void WatchesTypedData ()
		{
			using (LiveTarget target = new LiveTarget (s_tree))
			{
				ILiveConnection connection = target.Connect ();
				ILiveTypedItem status = Decorate (connection, 0);
				List<LiveTypedItemEventArgs> raised = new List<LiveTypedItemEventArgs> ();
				EventHandler<LiveTypedItemEventArgs> handler = (sender, e) => raised.Add (e);
				status.TypedItemDirtiedWithData += handler;

				target.Send ("set /status 0100020003000000");
				Assert.True (LiveTarget.UpdateUntil (() => raised.Count == 1, connection));
				// Item is the typed item itself, not the item it decorates.
				Assert.Same (status, raised[0].Item);
				Assert.Equal (new byte[] { 1, 0, 2, 0, 3, 0, 0, 0 }, raised[0].Data);

				status.TypedItemDirtiedWithData -= handler;
				target.Send ("set /status 09");
				Assert.True (LiveTarget.UpdateUntil (() => status.Receive ()[0] == 9, connection));
				Assert.Single (raised);
			}
		}
	}
}
