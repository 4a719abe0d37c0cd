/*
 * Names one element of an array field by pairing the field with an index; it holds no data itself,
 * and the field's indexer that creates it is what checks the index range.
 */
using System;

namespace Belravel.Live.Client.Typed
{
	public partial struct LiveTypedItemArrayFieldEntry : ILiveTypedItemArrayFieldEntry
	{
		private LiveTypedItemField		m_arrayField;
		private int						m_index;

		#region ILiveTypedItemArrayFieldEntry

		public ILiveTypedItemField ArrayField
		{
			get
			{
				return m_arrayField;
			}
		}

		public int Index
		{
			get
			{
				return m_index;
			}
		}

		#endregion

		internal LiveTypedItemArrayFieldEntry (LiveTypedItemField arrayField, int index)
		{
			m_arrayField = arrayField;
			m_index = index;
		}
	}
}
