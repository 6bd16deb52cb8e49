/*
 * Describes one field of a bound control: its kind, name, title, an options object and flags for
 * custom, hidden and not-null fields. The nested enum lists the kinds plus aliases that share
 * their numbers. Every public instance property, including the nested TSyncCloudFieldOptions, is
 * saved and restored through reflection.
 */
using System;
using System.ComponentModel;
using System.Reflection;
using System.Runtime.Serialization;

namespace ZensaLor.Controls
{
	[Serializable()]
	public class TSyncCloudField : ISerializable
	{
		/// <summary>
		/// Aliases share a value with their base member, so bit, checkbox and Bool are all 20 and
		/// compare equal. Besides the nine base members, only email (12) and html (14) have their
		/// own numbers. Note that date maps to DateTime (30) while Date maps to DateOnly (33).
		/// Enum.ToString on a shared value may return any of its names, so compare values, not
		/// names.
		/// </summary>
		public enum SyncCloudFieldType
		{
			#region Enum Members

			Text = 10,
			Bool = 20,
			DateTime = 30,
			DateOnly = 33,
			HourOnly = 36,
			Button = 40,
			Number = 50,
			Options = 60,
			Image = 70,
			email = 12,
			html = 14,
			nvarchar = Text,
			string_with_mask = Text,
			bit = Bool,
			checkbox = Bool,
			date = DateTime,
			Date = DateOnly,
			Time = HourOnly,
			ButtonCell = Button,
			bigint = Number,
			numeric_any = Number,
			Combo = Options,
			combo = Options,
			combobox = Options

			#endregion Enum Members
		}

		#region Definiciones Privadas

		private SyncCloudFieldType _TipoCampo = SyncCloudFieldType.Text;
		private TSyncCloudFieldOptions _Opciones = new TSyncCloudFieldOptions();
		private string _NombreCampo = "";
		private string _TituloCampo = "";
		private bool _IsCustomField = false;
		private bool _Hidden = false;
		private string _CustomExpressionValue = "";
		private bool _NotNullField = false;

		#endregion Definiciones Privadas


		#region Constructores


		public TSyncCloudField()
		{
		}

		// This constructor is used to deserialize values.
		protected TSyncCloudField(SerializationInfo info, StreamingContext context)
		{
			// Reads back each public property under its name. A name missing from the stored data
			// makes GetValue throw, so a new public property needs care with fields serialized
			// earlier.
			if (info == null) throw new System.ArgumentNullException("info");

			foreach (PropertyInfo propertyInfo in this.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance))
			{
				propertyInfo.SetValue(this, info.GetValue(propertyInfo.Name, propertyInfo.PropertyType), null);
			}
		}


		#endregion Constructores


		#region PropiedadesPublicas

		public SyncCloudFieldType TipoCampo
		{
			get
			{
				return _TipoCampo;
			}
			set
			{
				_TipoCampo = value;
			}
		}

		[TypeConverter(typeof(ExpandableObjectConverter))]
		public TSyncCloudFieldOptions Opciones
		{
			get
			{
				return _Opciones;
			}
			set
			{
				_Opciones = value;
			}
		}

		public string NombreCampo
		{
			get
			{
				return _NombreCampo;
			}
			set
			{
				_NombreCampo = value;
			}
		}

		public string TituloCampo
		{
			get
			{
				return _TituloCampo;
			}
			set
			{
				_TituloCampo = value;
			}
		}

		public bool IsCustomField
		{
			get
			{
				return _IsCustomField;
			}
			set
			{
				_IsCustomField = value;
			}
		}

		public bool Hidden
		{
			get
			{
				return _Hidden;
			}
			set
			{
				_Hidden = value;
			}
		}

		public string CustomExpressionValue
		{
			get
			{
				return _CustomExpressionValue;
			}
			set
			{
				_CustomExpressionValue = value;
			}
		}

		public bool NotNullField
		{
			get
			{
				return _NotNullField;
			}
			set
			{
				_NotNullField = value;
			}
		}

		#endregion PropiedadesPublicas


		#region Metodos Publicos

		/// <summary>
		/// Returns NombreCampo, so a printed list of fields shows names rather than titles.
		/// </summary>
		public override string ToString()
		{
			return NombreCampo;
		}

		#endregion Metodos Publicos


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
