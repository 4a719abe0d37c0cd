/*
 * Serves a typed item's fields both as a read-only list in type order and by name, through a
 * dictionary built once in the constructor.
 */
using System.Collections.Generic;

namespace Belravel.Live.Client.Typed
{
	public class LiveTypedItemFieldCollection : System.Collections.ObjectModel.ReadOnlyCollection<ILiveTypedItemField>, ILiveTypedItemFieldCollection
	{
		private Dictionary<string, ILiveTypedItemField> m_fieldsByName;
		private ILiveTypedItem m_parentItem;

		#region ILiveTypedItemFieldCollection

		/// <summary>
		/// Finds a <code>LiveTypedItemField</code> by its name.
		/// For instance, a <code>LiveTypedItem</code> containing the contents of a
		/// simple C++ struct such as:
		/// <example>
		/// <code>
		/// struct PlayerStatus
		/// {
		/// 	u16		m_power;
		/// 	u16		m_energy;
		/// 	u32		m_funds;
		/// };
		/// </code>
		/// </example>
		/// will contain 3 <code>LiveTypedItemField</code>s which can then be retrived
		/// by simple calls to this this property like this:
		/// <example>
		/// <code>
		/// ILiveTypedItem playerStatusTypedItem;
		/// LiveClient.TryDecorate(liveItem, out playerStatusTypedItem);
		/// ILiveTypedItemField powerField = playerStatusTypedItem.Fields[ "m_power" ];
		/// ILiveTypedItemField energyField = playerStatusTypedItem.Fields[ "m_energy" ];
		/// ILiveTypedItemField fundsField = playerStatusTypedItem.Fields[ "m_funds" ];
		/// </code>
		/// </example>
		/// </summary>
		/// <param name="fieldName">
		/// The exact case sensitive name of the LiveTypedItemField
		/// </param>
		/// <returns>
		/// A <code>LiveTypedItemField</code> refering to the C++ struct field.
		/// </returns>
		/// <seealso cref="Belravel.Live.Client.Typed.LiveTypedItemFieldCollection" />
		public virtual ILiveTypedItemField this [string fieldName]
		{
			get
			{
				ILiveTypedItemField field;
				// Lookup is exact and case-sensitive; an unknown name throws, and the message
				// names the parent item.
				if (!m_fieldsByName.TryGetValue (fieldName, out field))
				{
					throw new LiveTypedException (string.Format ("LiveTypedItem \"{0}\" doesn't have a field named \"{1}\".",
						m_parentItem.Name,
						fieldName));
				}
				return field;
			}
		}

		#endregion

		#region Construct

		internal LiveTypedItemFieldCollection (ILiveTypedItem parentItem, IList<ILiveTypedItemField> itemFields)
			: base (itemFields)
		{
			m_parentItem = parentItem;
			m_fieldsByName = new Dictionary<string, ILiveTypedItemField> ();
			foreach (ILiveTypedItemField itemField in itemFields)
			{
				// Two fields with the same name make Add throw ArgumentException, so construction
				// fails rather than one field hiding the other.
				m_fieldsByName.Add (itemField.TypeField.Name, itemField);
			}
		}
		#endregion
	}
}
