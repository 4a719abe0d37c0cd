/*
 * Tests browsing the group and item tree and watching it change. It checks that GetChildren
 * returns children in the order they were declared, with their sizes. Repeated calls return the
 * same node objects. ChildCreated and ChildDestroyed are raised while Update runs. A destroyed
 * node reports IsValid false and refuses to be read.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Xunit;

namespace Belravel.Live.Client.Tests
{
	public class TreeTests
	{
		/// <summary>
		/// An item declared as int32 has size 4, while one declared with a bare 16 is an untyped
		/// 16-byte item.
		/// </summary>
		private static readonly string[] s_tree = { "group /a", "item /a/x int32", "item /a/y 16", "group /b" };

		[Fact]
		public void BrowsesGroupsAndItems ()
		{
			using (LiveTarget target = new LiveTarget (s_tree))
			{
				ILiveConnection connection = target.Connect ();
				ReadOnlyCollection<ILiveNode> top = connection.RootGroup.GetChildren ();

				Assert.Equal (new[] { "a", "b" }, new[] { top[0].Name, top[1].Name });
				ILiveGroup a = Assert.IsAssignableFrom<ILiveGroup> (top[0]);
				Assert.IsAssignableFrom<ILiveGroup> (top[1]);
				ReadOnlyCollection<ILiveNode> children = a.GetChildren ();
				ILiveItem x = Assert.IsAssignableFrom<ILiveItem> (children[0]);
				ILiveItem y = Assert.IsAssignableFrom<ILiveItem> (children[1]);
				Assert.Equal ("x", x.Name);
				Assert.Equal (4, x.Size);
				Assert.Equal ("y", y.Name);
				Assert.Equal (16, y.Size);
				// Both checks use Assert.Same, so the same object must come back on each call, not
				// merely an equal one.
				Assert.Same (x, a.GetChildren ()[0]);
				Assert.Same (a, connection.RootGroup.GetChildren ()[0]);
				connection.Disconnect ();
			}
		}

		[Fact]
		public void WatchesChildrenCreatedAndDestroyed ()
		{
			using (LiveTarget target = new LiveTarget (s_tree))
			{
				ILiveConnection connection = target.Connect ();
				ILiveGroup a = (ILiveGroup)connection.RootGroup.GetChildren ()[0];
				ILiveNode x = a.GetChildren ()[0];
				List<ILiveNode> created = new List<ILiveNode> (), destroyed = new List<ILiveNode> ();
				System.EventHandler<LiveGroupEventArgs> onCreated = (sender, e) => created.Add (e.Node);
				a.ChildCreated += onCreated;
				a.ChildDestroyed += (sender, e) => destroyed.Add (e.Node);

				target.Send ("item /a/z uint8");
				target.Send ("destroy /a/x");
				// Only the destroy is awaited. The creation is still expected to have been raised
				// by then, because the creation line was sent first.
				Assert.True (LiveTarget.UpdateUntil (() => destroyed.Count > 0, connection));

				ILiveItem z = Assert.IsAssignableFrom<ILiveItem> (Assert.Single (created));
				Assert.Equal ("z", z.Name);
				Assert.Equal (1, z.Size);
				Assert.Same (x, Assert.Single (destroyed));
				Assert.False (x.IsValid);
				// Reading a destroyed item throws LiveNodeDeletedException.
				Assert.Throws<LiveNodeDeletedException> (() => ((ILiveItem)x).Receive ());
				Assert.Equal (new[] { "y", "z" }, new[] { a.GetChildren ()[0].Name, a.GetChildren ()[1].Name });

				a.ChildCreated -= onCreated;
				target.Send ("item /a/w uint8");
				// The new root group serves as a marker. Once the root has three children, the
				// earlier /a/w creation has also been processed, so the single created entry
				// proves the removed handler stayed silent.
				target.Send ("group /marker");
				Assert.True (LiveTarget.UpdateUntil (() => connection.RootGroup.GetChildren ().Count == 3, connection));
				Assert.Single (created);
				connection.Disconnect ();
			}
		}
	}
}
