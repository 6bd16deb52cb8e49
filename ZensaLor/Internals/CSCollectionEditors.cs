using System.Collections.Generic;
using System.ComponentModel.Design;

namespace ZensaLor.Internals
{
	/// <summary>
	/// Design-time editors of the filter and order lists named in the [Editor] attributes.
	/// </summary>
	public class CSFilterDetailCollectionEditor : CollectionEditor
	{
		public CSFilterDetailCollectionEditor() : base(typeof(List<FilterDetails>)) { }
	}

	public class CSOrderFieldCollectionEditor : CollectionEditor
	{
		public CSOrderFieldCollectionEditor() : base(typeof(List<GetOptions_OrderField>)) { }
	}

	public class CSFilterCollectionEditor : CollectionEditor
	{
		public CSFilterCollectionEditor() : base(typeof(List<GetOptions_Filter>)) { }
	}
}
