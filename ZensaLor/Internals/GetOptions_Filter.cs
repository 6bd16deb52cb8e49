/*
 * Holds one named filter group for a record request: a FilterType plus two lists of FilterDetails,
 * one joined with AND and one with OR. GetRecordsOptions finds a group by Nombre and appends to
 * its lists through AddAndFilters and AddOrFilters. When it builds its request dictionary, it
 * reads Tipo and the entries of both lists. Binary serialization is done by reflection:
 * GetObjectData stores every public instance property under its own name, and the protected
 * constructor reads them back the same way.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using ZensaLor.Options;
using System.Reflection;
using System.Security.Permissions;
using System.ComponentModel;
using System.Drawing.Design;

namespace ZensaLor.Internals
{
    [Serializable()]
    public class GetOptions_Filter : ISerializable
    {
        #region Constructores

        /// <summary>
        /// Each constructor chains down to the four-argument one. Any argument left out becomes an
        /// empty name, FilterType.And, or a new empty list.
        /// </summary>
        public GetOptions_Filter() : this("")
        {
        }

        public GetOptions_Filter(string nombre) : this(nombre, FilterType.And)
        {
        }

        public GetOptions_Filter(string nombre, FilterType tipo) : this(nombre, tipo, new List<FilterDetails>())
        {
        }

        public GetOptions_Filter(string nombre, FilterType tipo, List<FilterDetails> filtrosand) : this(nombre, tipo, filtrosand, new List<FilterDetails>())
        {
        }

        public GetOptions_Filter(string nombre, FilterType tipo, List<FilterDetails> filtrosand, List<FilterDetails> filtrosor)
        {
            Nombre = nombre;
            Tipo = tipo;
            // The lists are stored by reference, not copied, so AddAndFilters and AddOrFilters
            // later append into the caller's own list objects.
            FiltrosAnd = filtrosand;
            FiltrosOr = filtrosor;
        }

        /// <summary>
        /// Este constructor se utiliza en la deserialización (obtener un objeto a partir de un Byte[])
        /// </summary>
        protected GetOptions_Filter(SerializationInfo info, StreamingContext context)
        {
            if (info == null)
                throw new System.ArgumentNullException("info");

            // Field initializers have already run here. Each public property is then overwritten
            // with the value stored under its name, so the stream must hold an entry for all four
            // properties or GetValue throws.
            var props = this.GetType().GetProperties(BindingFlags.Instance | BindingFlags.Public);
            foreach (PropertyInfo prop in props)
                prop.SetValue(this, info.GetValue(prop.Name, prop.PropertyType), null);
        }

        #endregion

        #region Propiedades

        [Description("Nombre del filtro. Es meramente informativo")]
        public string Nombre
        {
            get { return _Nombre; }
            set { _Nombre = value; }
        }
        string _Nombre = "";

        [Description("Tipo del filtro. Con este parámetro indicaremos como queremos \"juntar\" los filtros \"AND\" y los filtros \"OR\"")]
        public FilterType Tipo { get; set; }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [System.ComponentModel.Editor(typeof(CSFilterDetailCollectionEditor), typeof(System.Drawing.Design.UITypeEditor))]
        [DisplayName("Filtros AND"), Description("Listado de filtros que se \"unirán\" con AND")]
        public List<FilterDetails> FiltrosAnd
        {
            get { return _FiltrosAnd; }
            set { _FiltrosAnd = value; }
        }
        List<FilterDetails> _FiltrosAnd = new List<FilterDetails>();
        
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [System.ComponentModel.Editor(typeof(CSFilterDetailCollectionEditor), typeof(System.Drawing.Design.UITypeEditor))]
        [DisplayName("Filtros OR"), Description("Listado de filtros que se \"unirán\" con OR")]
        public List<FilterDetails> FiltrosOr
        {
            get { return _FiltrosOr; }
            set { _FiltrosOr = value; }
        }
        List<FilterDetails> _FiltrosOr = new List<FilterDetails>();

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
            // Writes Nombre, Tipo, FiltrosAnd and FiltrosOr by property name, which is the exact
            // key set the deserialization constructor expects.
            var props = this.GetType().GetProperties(BindingFlags.Instance | BindingFlags.Public);
            foreach (PropertyInfo prop in props)
                info.AddValue(prop.Name, prop.GetValue(this, null));
        }
        #endregion

        /// <summary>
        /// Appends in the given order with no duplicate check. For example, adding the same two
        /// details twice leaves four entries.
        /// </summary>
        public void AddAndFilters(List<FilterDetails> filters)
        {
            for (int i = 0; i < filters.Count; i++)
                FiltrosAnd.Add(filters[i]);
        }

        public void AddOrFilters(List<FilterDetails> filters)
        {
            for (int i = 0; i < filters.Count; i++)
                FiltrosOr.Add(filters[i]);
        }
    }
}
