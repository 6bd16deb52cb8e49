/*
 * Options for where a field's values come from: SourceType chooses between the Values and Table
 * members, Valores holds a list of OptionValues, and three strings hold a table name, key field
 * name and text expression. The class only stores these and does not check that the filled members
 * match SourceType. All public properties round-trip through reflection-based serialization.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.Serialization;
using System.ComponentModel;
using System.Drawing.Design;

namespace ZensaLor.Controls
{
	[Serializable()]
	public class TSyncCloudFieldOptions : ISerializable
	{
		/// <summary>
		/// Values is 0 and Table is 1, and Constant and FromDorraTroTable are aliases of them.
		/// Because Values is the zero member, it is the SourceType of a new instance.
		/// </summary>
		public enum SourceTypeEnum
		{
			Values,
			Table,
			Constant = Values,
			FromDorraTroTable = Table
		}

		#region Internal Definitions

		private SourceTypeEnum _SourceType;
		private List<OptionValues> _Valores = new List<OptionValues>();
		private string _TableName = "";
		private string _KeyFieldName = "";
		private string _TextFieldExpression = "";

		#endregion Internal Definitions


		#region Constructors


		public TSyncCloudFieldOptions()
		{
		}

		// This constructor is used to deserialize values.
		protected TSyncCloudFieldOptions(SerializationInfo info, StreamingContext context)
		{
			if (info == null) throw new System.ArgumentNullException("info");

			foreach (PropertyInfo propertyInfo in this.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance))
			{
				propertyInfo.SetValue(this, info.GetValue(propertyInfo.Name, propertyInfo.PropertyType), null);
			}
		}


		#endregion Constructors


		#region Public Methods

		/// <summary>
		/// Writes the same property set the deserializing constructor reads, so SourceType, Valores
		/// and the three strings are saved and restored together.
		/// </summary>
		public void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			if (info == null) throw new System.ArgumentNullException("info");

			foreach (PropertyInfo propertyInfo in this.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance))
			{
				info.AddValue(propertyInfo.Name, propertyInfo.GetValue(this, null));
			}
		}

		#endregion Public Methods

		#region Public Properties

		public SourceTypeEnum SourceType
		{
			get
			{
				return _SourceType;
			}
			set
			{
				_SourceType = value;
			}
		}

		/// <summary>
		/// The property grid edits this list with CSValuesForFieldCollectionEditor; the default
		/// list is empty, not null.
		/// </summary>
		[Editor(typeof(CSValuesForFieldCollectionEditor), typeof(UITypeEditor))]
		public List<OptionValues> Valores
		{
			get
			{
				return _Valores;
			}
			set
			{
				_Valores = value;
			}
		}

		public string TableName
		{
			get
			{
				return _TableName;
			}
			set
			{
				_TableName = value;
			}
		}

		public string KeyFieldName
		{
			get
			{
				return _KeyFieldName;
			}
			set
			{
				_KeyFieldName = value;
			}
		}

		public string TextFieldExpression
		{
			get
			{
				return _TextFieldExpression;
			}
			set
			{
				_TextFieldExpression = value;
			}
		}

		#endregion Public Properties

	}
}
