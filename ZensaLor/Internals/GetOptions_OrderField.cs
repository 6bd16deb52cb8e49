/*
 * Describes one sort key for a record request: a field name and a sort order, where Default means
 * no explicit direction. ToString gives a readable form such as "Price DESC". GetOrderObject gives
 * the value that GetRecordsOptions places in its "o" list: a plain name for Default, or a
 * two-entry dictionary otherwise. Serialization mirrors the other option classes, copying every
 * public property by name through reflection.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using ZensaLor.Options;
using System.Reflection;
using System.Security.Permissions;
using System.ComponentModel;

namespace ZensaLor.Internals
{
    [Serializable()]
    public class GetOptions_OrderField : ISerializable
    {
        #region Constructores

        public GetOptions_OrderField() : this("")
        {
        }

        public GetOptions_OrderField(string fieldname) : this(fieldname, FieldOrderType.Ascending)
        {
        }

        /// <summary>
        /// The other constructors pass Ascending unless an order is given, so a bare name sorts
        /// ascending, not Default.
        /// </summary>
        public GetOptions_OrderField(string fieldname, FieldOrderType tipo)
        {
            FieldName = fieldname;
            SortOrder = tipo;
        }

        #endregion

        #region Propiedades

        [DisplayName("Nombre de campo"), Description("Nombre del campo por el cual se ordenarán los registros")]
        public string FieldName
        {
            get { return _FieldName; }
            set { _FieldName = value; }
        }
        string _FieldName = "";
        
        [DisplayName("Modo de ordenación"), Description("Indica si queremos ordenar por el campo especificado de manera ascendente o descendente")]
        public FieldOrderType SortOrder
        {
            get { return _SortOrder; }
            set { _SortOrder = value; }
        }
        FieldOrderType _SortOrder;

        /// <summary>
        /// Hidden alias that reads and writes the same backing field as SortOrder. Because it is
        /// public, it is also serialized and restored, and both properties end up with the same
        /// stored value.
        /// </summary>
        [Browsable(false), Description("Modo de ordenación (es lo mismo que \"SortOrder\")")]
        public FieldOrderType OrderType
        {
            get { return _SortOrder; }
            set { _SortOrder = value; }
        }

        public enum FieldOrderType
        {
            Ascending,
            Descending,
            Default
        }

        #endregion

        #region Funciones

        /// <summary>
        /// Este constructor se utiliza en la deserialización (obtener un objeto a partir de un Byte[])
        /// </summary>
        protected GetOptions_OrderField(SerializationInfo info, StreamingContext context)
        {
            if (info == null)
                throw new System.ArgumentNullException("info");

            // SortOrder and OrderType are both set from the stream, and each writes to _SortOrder.
            var props = this.GetType().GetProperties(BindingFlags.Instance | BindingFlags.Public);
            foreach (PropertyInfo prop in props)
                prop.SetValue(this, info.GetValue(prop.Name, prop.PropertyType), null);
        }
        
        public override string ToString()
        {
            // Trim removes the leading space when FieldName is empty. For example, an empty name
            // with Ascending gives "ASC", and "Price" with Default gives "Price".
            return (FieldName + (SortOrder != FieldOrderType.Default ? " " + (SortOrder == FieldOrderType.Ascending ? "ASC" : "DESC") : "")).Trim();
        }

        #endregion

        #region Serializacion binaria

        /// <summary>
        /// Este método obtiene los datos serializados de la clase (proceso de serializar, es decir, pasar un objeto a un binario)
        /// </summary>
        [SecurityPermissionAttribute(SecurityAction.Demand, SerializationFormatter = true)]
        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            if (info == null)
                throw new System.ArgumentNullException("info");
            var props = this.GetType().GetProperties(BindingFlags.Instance | BindingFlags.Public);
            foreach (PropertyInfo prop in props)
                info.AddValue(prop.Name, prop.GetValue(this, null));
        }
        #endregion

        /// <summary>
        /// A Default order returns just the field name string. Otherwise it returns a dictionary,
        /// for example {"f": "Price", "o": "DESC"} for a descending sort on Price.
        /// </summary>
        public object GetOrderObject()
        {
            object retorno = null;
            if (SortOrder == FieldOrderType.Default)
                retorno = FieldName;
            else
            {
                retorno = new Dictionary<string, string>(){
                    {"f",FieldName},
                    {"o",(SortOrder==FieldOrderType.Ascending?"ASC":"DESC")}
                };
            }
            return retorno;
        }
    }
}
