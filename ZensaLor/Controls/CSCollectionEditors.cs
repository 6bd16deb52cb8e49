using System.Collections.Generic;
using System.ComponentModel.Design;
using ZensaLor.Internals;

namespace ZensaLor.Controls
{
	/// <summary>
	/// Design-time editors of the lists named in the [Editor] attributes, one for each item type.
	/// </summary>
	public class CSFieldCollectionEditor : CollectionEditor
	{
		public CSFieldCollectionEditor() : base(typeof(List<TSyncCloudField>)) { }
	}

	public class CSValuesForFieldCollectionEditor : CollectionEditor
	{
		public CSValuesForFieldCollectionEditor() : base(typeof(List<OptionValues>)) { }
	}
}

namespace ZensaLor.Internals
{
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
