/*
 * Base option set for a data-bound control: a declared field list, a last synchronization
 * timestamp, record retrieval options and an OnlyShowFieldsDeclared flag, plus protected
 * field-definition state. Serialization reflects over the runtime type's public instance
 * properties, so it also saves and restores public properties of derived classes but never the
 * protected state. Clone returns a shallow copy.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing.Design;
using System.Reflection;
using System.Runtime.Serialization;
using ZensaLor.Classes;
using ZensaLor.Options;

namespace ZensaLor.Controls
{
	public class BasicClassesCSOptionsBase : ISerializable, ICloneable
	{

		#region Definiciones Privadas

		private List<TSyncCloudField> _Campos = new List<TSyncCloudField>();
		private string _LastSyncronizationDatetime = "";
		private GetRecordsOptions _OpcionesGetRecords = new GetRecordsOptions();
		private bool _OnlyShowFieldsDeclared = false;
		private bool _FieldDefsLoaded = false;

		/// <summary>
		/// Field definitions keyed by name, kept next to the FieldDefsLoaded flag. Both are
		/// protected, so neither is serialized, and a deserialized instance starts with an empty
		/// dictionary and the flag false.
		/// </summary>
		private Dictionary<string, GetAppTables_FieldClass> _CamposDefinidosEnTabla = new Dictionary<string, GetAppTables_FieldClass>();
		/// <summary>
		/// Starts with four system field names; derived classes can read or replace the list
		/// through the protected CamposNoVisibles property.
		/// </summary>
		private List<string> _CamposNoVisibles = new List<string> { "Deleted", "CS_SYS_AreaID", "ModificationDateTime", "CreationUserName" };

		#endregion Definiciones Privadas


		#region Propiedades Publicas


		/// <summary>
		/// The Editor attribute makes the property grid open CSFieldCollectionEditor for this list,
		/// and Hidden keeps the Windows Forms designer from writing the list into generated code.
		/// </summary>
		[Editor(typeof(CSFieldCollectionEditor), typeof(UITypeEditor))]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public List<TSyncCloudField> Campos
		{
			get
			{
				return _Campos;
			}
			set
			{
				_Campos = value;
			}
		}

		public bool OnlyShowFieldsDeclared
		{
			get
			{
				return _OnlyShowFieldsDeclared;
			}
			set
			{
				_OnlyShowFieldsDeclared = value;
			}
		}
		
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public string LastSyncronizationDatetime
		{
			get
			{
				return _LastSyncronizationDatetime;
			}
			set
			{
				_LastSyncronizationDatetime = value;
			}
		}

		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[TypeConverter(typeof(ExpandableObjectConverter))]
		public GetRecordsOptions OpcionesGetRecords
		{
			get
			{
				return _OpcionesGetRecords;
			}
			set
			{
				_OpcionesGetRecords = value;
			}
		}

		protected bool FieldDefsLoaded
		{
			get
			{
				return _FieldDefsLoaded;
			}
			set
			{
				_FieldDefsLoaded = value;
			}
		}

		protected Dictionary<string, GetAppTables_FieldClass> CamposDefinidosEnTabla
		{
			get
			{
				return _CamposDefinidosEnTabla;
			}
			set
			{
				_CamposDefinidosEnTabla = value;
			}
		}

		protected List<string> CamposNoVisibles
		{
			get
			{
				return _CamposNoVisibles;
			}
			set
			{
				_CamposNoVisibles = value;
			}
		}

		#endregion Propiedades


		#region Constructores

		public BasicClassesCSOptionsBase()
		{
		}

		// This constructor is used to deserialize values.
		protected BasicClassesCSOptionsBase(SerializationInfo info, StreamingContext context) : this()
		{
			// Each public instance property of the runtime type is read back under its own name.
			// If the stored data lacks one of those names, SerializationInfo.GetValue throws
			// SerializationException, so adding a public property affects data written before it
			// existed.
			if (info == null) throw new System.ArgumentNullException("info");

			foreach (PropertyInfo propertyInfo in this.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance))
			{
				propertyInfo.SetValue(this, info.GetValue(propertyInfo.Name, propertyInfo.PropertyType), null);
			}
		}

		/// <summary>
		/// Writes every public instance property under its name, which is the same set the
		/// deserializing constructor reads back. FlattenHierarchy only concerns static members,
		/// which this lookup does not request.
		/// </summary>
		public void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			if (info == null) throw new System.ArgumentNullException("info");

			foreach (PropertyInfo propertyInfo in this.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance | BindingFlags.FlattenHierarchy))
			{
				info.AddValue(propertyInfo.Name, propertyInfo.GetValue(this, null));
			}
		}


		#endregion Constructores


		#region Metodos Publicos

		/// <summary>
		/// MemberwiseClone copies field values only, so the clone shares Campos, OpcionesGetRecords
		/// and the protected lists and dictionaries with the original. Adding a field to one
		/// instance's list changes both.
		/// </summary>
		public object Clone()
		{
			return this.MemberwiseClone();
		}

		/// <summary>
		/// Only clears FieldDefsLoaded and leaves CamposDefinidosEnTabla as it is; because the
		/// method is virtual, derived classes can add their own reset steps.
		/// </summary>
		public virtual void SetMustReloadFieldDefinitions()
		{
			FieldDefsLoaded = false;
		}


		#endregion Metodos Publicos
		
	}
}
