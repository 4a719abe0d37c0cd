/*
 * Tests the type converter that TypeDescriptor returns for a typed item, and the example program's
 * printout of a sample tree. The converter gives one property per field of the item's type, in
 * declared order, with the type name as category. Reading and writing those properties goes
 * through the item's bytes. A primitive-typed item instead gets a single property named Value. The
 * example test runs Program.Main against a target's port while capturing Console output.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Linq;
using Belravel.Live.Client.Example;
using Belravel.Live.Client.Typed;
using Xunit;

namespace Belravel.Live.Client.Tests
{
	public class ConverterTests
	{
		[Fact]
		public void ShowsAndEditsTypedItemsAsProperties ()
		{
			using (LiveTarget target = new LiveTarget (TypedTests.s_tree))
			{
				// The bytes are set before connecting; the wait below then confirms that the
				// connection has picked them up. Read little-endian, they give m_power 1, m_energy
				// 2 and m_funds 3.
				target.Send ("set /status 0100020003000000");
				ILiveConnection connection = target.Connect ();
				ILiveTypedItem status = TypedTests.Decorate (connection, 0);
				Assert.True (LiveTarget.UpdateUntil (() => status.Receive ()[0] == 1, connection));

				TypeConverter converter = TypeDescriptor.GetConverter (status);
				Assert.True (converter.GetPropertiesSupported ());
				PropertyDescriptorCollection properties = converter.GetProperties (new Context (status), status);
				Assert.Equal (new[] { "m_power", "m_energy", "m_funds" }, new[] { properties[0].Name, properties[1].Name, properties[2].Name });
				Assert.Equal (typeof (uint), properties["m_funds"].PropertyType);
				Assert.Equal ("PlayerStatus", properties["m_funds"].Category);
				// A context built around null yields the same property names as one built around
				// the item.
				Assert.Equal (new[] { "m_power", "m_energy", "m_funds" },
					converter.GetProperties (new Context (null), status).Cast<PropertyDescriptor> ().Select (property => property.Name));
				Assert.Equal ((ushort)2, properties["m_energy"].GetValue (status));
				// Setting 9 rewrites only bytes 4 to 7 as 09 00 00 00 and leaves the first two
				// fields as 1 and 2.
				properties["m_funds"].SetValue (status, 9u);
				Assert.Equal (new byte[] { 1, 0, 2, 0, 9, 0, 0, 0 }, status.Receive ());

				ILiveTypedItem profile = TypedTests.Decorate (connection, 1);
				properties = converter.GetProperties (new Context (profile), profile);
				// A char[16] field is exposed as a string, while an int16[3] field becomes a short
				// array.
				Assert.Equal (typeof (string), properties["m_name"].PropertyType);
				Assert.Equal (typeof (short[]), properties["m_scores"].PropertyType);
				properties["m_name"].SetValue (profile, "hero");
				properties["m_scores"].SetValue (profile, new short[] { 1, 2, 3 });
				Assert.Equal ("hero", properties["m_name"].GetValue (profile));
				Assert.Equal (new short[] { 1, 2, 3 }, properties["m_scores"].GetValue (profile));

				ILiveTypedItem speed = TypedTests.Decorate (connection, 2);
				properties = converter.GetProperties (new Context (speed), speed);
				PropertyDescriptor value = Assert.Single (properties.Cast<PropertyDescriptor> ());
				Assert.Equal ("Value", value.Name);
				Assert.Equal ("float", value.Category);
				Assert.Equal (typeof (float), value.PropertyType);
				value.SetValue (speed, 2.5f);
				Assert.Equal (2.5f, value.GetValue (speed));
			}
		}

		[Fact]
		public void TheExamplePrintsTheSampleTree ()
		{
			using (LiveTarget target = new LiveTarget (File.ReadAllLines (Path.Combine (LiveTarget.Root, "stubs", "sample.tree"))))
			{
				// The previous writer is restored in the finally block, so later tests still write
				// to the real console even if Main throws.
				TextWriter console = Console.Out;
				StringWriter output = new StringWriter ();
				Console.SetOut (output);
				try
				{
					Assert.Equal (0, Program.Main (new[] { "127.0.0.1", target.Port.ToString () }));
				}
				finally
				{
					Console.SetOut (console);
				}
				// Groups end in a slash and items are indented under them, each with its size and
				// type name. Array values are joined with commas. The untyped seed item prints no
				// field lines.
				Assert.Equal (string.Join (Environment.NewLine,
					"player/",
					"  status (8 bytes, PlayerStatus)",
					"    m_power = 100",
					"    m_energy = 50",
					"    m_funds = 10000",
					"  profile (22 bytes, Profile)",
					"    m_name = hero",
					"    m_scores = 10, 20, 30",
					"  speed (4 bytes, float)",
					"    Value = 1.5",
					"world/",
					"  seed (8 bytes)",
					""), output.ToString ());
			}
		}
	}
}
