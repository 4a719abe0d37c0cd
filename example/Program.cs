/*
 * Connects to the program on a devkit (or to livetarget) at the host and port given on the command
 * line, prints its tree with each item's size and, for each typed item, its properties and their
 * values as a property grid would show them, then disconnects.
 */
using System;
using System.ComponentModel;
using System.Linq;
using Belravel.Live.Client.Typed;

namespace Belravel.Live.Client.Example
{
	public static class Program
	{
		public static int Main (string[] args)
		{
			if (args.Length != 2)
			{
				Console.Error.WriteLine ("usage: Example.exe HOST PORT");
				return 2;
			}
			ILiveConnection connection = LiveClient.CreateConnection ();
			connection.Connect (args[0], int.Parse (args[1]), "Belravel.Live.Client example");
			Print (connection.RootGroup, "");
			connection.Disconnect ();
			return 0;
		}

		private static void Print (ILiveGroup group, string indent)
		{
			foreach (ILiveNode node in group.GetChildren ())
			{
				ILiveItem item = node as ILiveItem;
				ILiveTypedItem typedItem;
				if (item == null)
				{
					Console.WriteLine ("{0}{1}/", indent, node.Name);
					Print ((ILiveGroup)node, indent + "  ");
				}
				else if (!LiveClient.TryDecorate (item, out typedItem))
				{
					Console.WriteLine ("{0}{1} ({2} bytes)", indent, node.Name, item.Size);
				}
				else
				{
					Console.WriteLine ("{0}{1} ({2} bytes, {3})", indent, node.Name, item.Size, typedItem.GetLiveType ().Name);
					TypeConverter converter = TypeDescriptor.GetConverter (typedItem);
					foreach (PropertyDescriptor property in converter.GetProperties (new Context (typedItem), typedItem))
					{
						object value = property.GetValue (typedItem);
						Array array = value as Array;
						Console.WriteLine ("{0}  {1} = {2}", indent, property.Name,
							array == null ? value : string.Join (", ", array.Cast<object> ()));
					}
				}
			}
		}
	}

	/// <summary>
	/// The context in which a property grid asks a converter for an item's properties.
	/// </summary>
	public sealed class Context : ITypeDescriptorContext
	{
		public Context (object instance)
		{
			Instance = instance;
		}

		public object Instance { get; }

		public IContainer Container
		{
			get { return null; }
		}

		public PropertyDescriptor PropertyDescriptor
		{
			get { return null; }
		}

		public bool OnComponentChanging ()
		{
			return true;
		}

		public void OnComponentChanged ()
		{
		}

		public object GetService (Type serviceType)
		{
			return null;
		}
	}
}
