/*
 * A named filter holding two lists of FilterDetails, FiltrosAND and FiltrosOR. FilterName and both
 * lists are saved and restored by reflection, and each FilterDetails in turn serializes its own
 * public properties.
 */
using System;
using System.Reflection;
using System.Collections.Generic;
using ZensaLor.Internals;
using System.Runtime.Serialization;

namespace ZensaLor.Controls
{
	[Serializable()]
	public class TSyncCloudFilter : ISerializable
	{
		#region Internal Definitions

		private string _FilterName = "";
		/// <summary>
		/// Both lists start empty rather than null, so conditions can be added to a new filter
		/// directly.
		/// </summary>
		private List<FilterDetails> _FiltrosAND = new List<FilterDetails>();
		private List<FilterDetails> _FiltrosOR = new List<FilterDetails>();

		#endregion Internal Definitions


		#region Public Properties

		public string FilterName
		{
			get
			{
				return _FilterName;
			}
			set
			{
				_FilterName = value;
			}
		}

		public List<FilterDetails> FiltrosAND
		{
			get
			{
				return _FiltrosAND;
			}
			set
			{
				_FiltrosAND = value;
			}
		}

		public List<FilterDetails> FiltrosOR
		{
			get
			{
				return _FiltrosOR;
			}
			set
			{
				_FiltrosOR = value;
			}
		}

		#endregion Public Properties


		#region Constructores

		public TSyncCloudFilter()
		{
		}

		// This constructor is used to deserialize values.
		protected TSyncCloudFilter(SerializationInfo info, StreamingContext context)
		{
			// Restores FilterName, FiltrosAND and FiltrosOR by name; if any of the three is
			// missing from the stored data, GetValue throws SerializationException.
			if (info == null) throw new System.ArgumentNullException("info");

			foreach (PropertyInfo propertyInfo in this.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance))
			{
				propertyInfo.SetValue(this, info.GetValue(propertyInfo.Name, propertyInfo.PropertyType), null);
			}
		}


		#endregion Constructores

		#region Serialization

		public void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			if (info == null) throw new System.ArgumentNullException("info");

			foreach (PropertyInfo propertyInfo in this.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance))
			{
				info.AddValue(propertyInfo.Name, propertyInfo.GetValue(this, null));
			}
		}

		#endregion Serialization		

	}
}
