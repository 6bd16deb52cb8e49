using System.Collections.Generic;
using System.ComponentModel.Design;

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
