/*
 * One filter condition on a named field: an operator with either a single string value or, for In,
 * a list of values. GetDictionary turns it into a short-key dictionary and ToString into readable
 * SQL-like text, both using _GetOperatorString. An optional internal delegate, set with
 * SetReplaceStringDelegate, rewrites the single value in GetDictionary only.
 */
using System;
using System.Reflection;
using System.Collections.Generic;
using ZensaLor.Options;
using System.ComponentModel;
using System.Drawing.Design;
using System.Runtime.Serialization;

namespace ZensaLor.Internals
{
	[Serializable()]
	public class FilterDetails : ISerializable
	{

		#region Internal Definitions

		private string _FieldName = "";
		private string _FieldValue = "";
		private FilterOperator _Operator;
		private List<string> _FieldValueIN = new List<string>();
		/// <summary>
		/// This is not a public property, so it is neither serialized nor restored. After
		/// deserialization it is null until SetReplaceStringDelegate is called again.
		/// </summary>
		private ReplaceFilterStringDelegate _ReplaceStringDelegate;

		#endregion Internal Definitions


		#region Constructores

		/// <summary>
		/// Every overload ends in the four-argument constructor. Overloads without a list get a
		/// fresh empty FieldValueIN, and the parameterless form yields an empty field name, an
		/// empty value and Equal.
		/// </summary>
		public FilterDetails() : this("", "")
		{
		}

		public FilterDetails(string FName, string FValue) : this(FName, FValue, FilterOperator.Equal)
		{
		}

		/// <summary>
		/// Selects In and leaves FieldValue empty; the list is stored by reference, not copied.
		/// </summary>
		public FilterDetails(string FName, List<string> FValueIN) : this(FName, "", FilterOperator.In, FValueIN)
		{
		}

		public FilterDetails(string FName, string FValue, FilterOperator Op) : this(FName, FValue, Op, new List<string>())
		{
		}

		public FilterDetails(string FName, string FValue, FilterOperator Op, List<string> FValueIN)
		{
			FieldName = FName;
			FieldValue = FValue;
			Operator = Op;
			FieldValueIN = FValueIN;
		}

		// This constructor is used to deserialize values.
		protected FilterDetails(SerializationInfo info, StreamingContext context)
		{
			if (info == null) throw new System.ArgumentNullException("info");

			foreach (PropertyInfo propertyInfo in this.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance))
			{
				propertyInfo.SetValue(this, info.GetValue(propertyInfo.Name, propertyInfo.PropertyType), null);
			}
		}


		#endregion Constructores


		#region Public Methods

		internal void SetReplaceStringDelegate(ReplaceFilterStringDelegate accion)
		{
			_ReplaceStringDelegate = accion;
		}

		/// <summary>
		/// Builds keys f (field), o (operator text) and v (value). For In, v is the FieldValueIN
		/// list itself, so later edits to the list show through. Otherwise v is FieldValue, passed
		/// through the replace delegate when one is set. Example: FieldName Edad, GreaterEqual,
		/// FieldValue 18 gives f=Edad, o=&gt;=, v=18. Like sends the raw value with no % added.
		/// </summary>
		public Dictionary<string, object> GetDictionary()
		{
			Dictionary<string, object> dRet = new Dictionary<string, object>();

			dRet.Add("f", FieldName);
			dRet.Add("o", this._GetOperatorString());
			if (this.Operator == FilterOperator.In)
			{
				dRet.Add("v", FieldValueIN);
			}
			else
			{
				string FValue = FieldValue;
				if (_ReplaceStringDelegate != null)
				{
					FValue = _ReplaceStringDelegate(FieldValue);					
				}

				dRet.Add("v", FValue);
			}

			return dRet;
		}

		public void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			if (info == null) throw new System.ArgumentNullException("info");

			foreach (PropertyInfo propertyInfo in this.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance))
			{
				info.AddValue(propertyInfo.Name, propertyInfo.GetValue(this, null));
			}
		}

		/// <summary>
		/// Readable form only: In wraps the values in parentheses joined by comma and space, and
		/// Like wraps the value in %. For example, Pais with In and [ES, FR] gives "Pais IN (ES,
		/// FR)", and Nombre Like ana gives "Nombre LIKE %ana%". The replace delegate is not applied
		/// here.
		/// </summary>
		public override string ToString()
		{
			string FValue = "";
			switch (Operator)
			{
				case FilterOperator.In:
					FValue = "(" + string.Join(", ", FieldValueIN.ToArray()) + ")";
					break;
				case FilterOperator.Like:
					FValue = "%" + FieldValue + "%";
					break;
				default:
					FValue = FieldValue;
					break;
			}

			return FieldName + " " + _GetOperatorString() + " " + FValue;
		}

		#endregion Public Methods


		#region Private Methods

		/// <summary>
		/// Maps each handled FilterOperator to its SQL-style symbol; an operator not listed in the
		/// switch yields an empty string.
		/// </summary>
		private string _GetOperatorString()
		{
			string sRet = "";

			switch (Operator)
			{
				case FilterOperator.Equal:
					sRet = "=";
					break;
				case FilterOperator.Greater:
					sRet = ">";
					break;
				case FilterOperator.GreaterEqual:
					sRet = ">=";
					break;
				case FilterOperator.In:
					sRet = "IN";
					break;
				case FilterOperator.Less:
					sRet = "<";
					break;
				case FilterOperator.LessEqual:
					sRet = "<=";
					break;
				case FilterOperator.Like:
					sRet = "LIKE";
					break;
				case FilterOperator.NotEqual:
					sRet = "<>";
					break;
			}

			return sRet;
		}

		#endregion Private Methods


		#region Public Properties

		[Description("Operación de comparación para el filtro")]
		public FilterOperator Operator
		{
			get
			{
				return _Operator;
			}
			set
			{
				_Operator = value;
			}
		}

		[Description("Nombre del campo por el que filtrar")]
		public string FieldName
		{
			get
			{
				return _FieldName;
			}
			set
			{
				_FieldName = value;
			}
		}

		[Description("Valor por el que filtrar")]
		public string FieldValue
		{
			get
			{
				return _FieldValue;
			}
			set
			{
				_FieldValue = value;
			}
		}

		[Editor("System.Windows.Forms.Design.StringCollectionEditor"+ ",System.Design, Version=2.0.0.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a",
			typeof(System.Drawing.Design.UITypeEditor))]
		[DisplayName("Valores IN")]
		[Description("Cuando la operación es \"IN\", se usará este valor para determinar la lista de valores posibles")]
		public List<string> FieldValueIN
		{
			get
			{
				return _FieldValueIN;
			}
			set
			{
				_FieldValueIN = value;
			}
		}

		#endregion Public Properties

	}
}
