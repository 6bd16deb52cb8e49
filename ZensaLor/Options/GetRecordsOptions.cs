using ZensaLor.Options;
using ZensaLor.Internals;
using System.Security.Permissions;
using System;
using System.ComponentModel;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.Serialization;

namespace ZensaLor.Options
{
    /// <summary>
    /// Request options for a record query. GetDictionary turns them into the payload: "f" filters,
    /// "o" sort fields, "nr" limit, "fields" returned columns and "mu" join mode. Binary
    /// serialization writes and reads every public instance property by name.
    /// </summary>
    [Serializable()]
    public class GetRecordsOptions : ISerializable, ICloneable
    {
        bool _ShowDeletedRows = true;
        ReplaceFilterStringDelegate _ReplaceStringInFilterDelegate = null;

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [System.ComponentModel.Editor(typeof(CSOrderFieldCollectionEditor), typeof(System.Drawing.Design.UITypeEditor))]
        [DisplayName("Campos de ordenación"), Description("Listado de campos y la manera de ordenar los resultados de la petición")]
        public List<GetOptions_OrderField> OrderFields
        {
            get { return _OrderFields; }
            set { _OrderFields = value; }
        }
        List<GetOptions_OrderField> _OrderFields = new List<GetOptions_OrderField>();
        
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [DisplayName("Límite de registros"), Description("Cantidad máxima de registros a retornar y número de registro a partir del cual obtener los datos")]
        [TypeConverter(typeof(System.ComponentModel.ExpandableObjectConverter))]
        public GetOptions_Limit Limite
        {
            get { return _Limite; }
            set { _Limite = value; }
        }
        GetOptions_Limit _Limite = new GetOptions_Limit();

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [System.ComponentModel.Editor(typeof(CSFilterCollectionEditor), typeof(System.Drawing.Design.UITypeEditor))]
        [DisplayName("Filtros"), Description("Listado de filtros a aplicar")]
        public List<GetOptions_Filter> Filtros
        {
            get { return _Filtros; }
            set { _Filtros = value; }
        }
        List<GetOptions_Filter> _Filtros = new List<GetOptions_Filter>();
        
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [System.ComponentModel.Editor("System.Windows.Forms.Design.StringCollectionEditor,System.Design, Version=2.0.0.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a", typeof(System.Drawing.Design.UITypeEditor))]
        [DisplayName("Campos a retornar"), Description("Listado de campos que se retornarán. Si no se especifica ninguno, se retornarán todos los campos de la tabla (recomendado)")]
        public List<string> FieldsToReturn
        {
            get { return _FieldsToReturn; }
            set { _FieldsToReturn = value; }
        }
        List<string> _FieldsToReturn = new List<string>();
        
        [DisplayName("Mostrar registros borrados"), Description("Indica si se deben mostrar los registros borrados (con \"Deleted\" igual a \"1\")")]
        public bool ShowDeletedRows
        {
            get { return _ShowDeletedRows; }
            set { _ShowDeletedRows = value; }
        }

        [DisplayName("Modo union multiples filtros"), Description("Indica el modo de union de multiple filtros personalizados")]
        public FilterType JoinMultipleFiltersMode
        {
            get { return _JoinMultipleFiltersMode; }
            set { _JoinMultipleFiltersMode = value; }
        }
        FilterType _JoinMultipleFiltersMode = FilterType.Or;

        public GetRecordsOptions()
        {
        }

        /// <summary>
        /// Este constructor se utiliza en la deserialización (obtener un objeto a partir de un Byte[])
        /// </summary>
        protected GetRecordsOptions(SerializationInfo info, StreamingContext context)
        {
            if (info == null)
                throw new System.ArgumentNullException("info");

            // Each public property is read back under its own name and type, so renaming a
            // property or adding one breaks reading data written before the change. Deleted rows
            // and the join mode come back through their public setters too.
            var props = this.GetType().GetProperties(BindingFlags.Instance | BindingFlags.Public);
            foreach (PropertyInfo prop in props)
                prop.SetValue(this, info.GetValue(prop.Name, prop.PropertyType), null);
        }

        #region Funciones básicas

        /// <summary>
        /// Añade un campo de ordenación a partir de la clase "GetOptions_OrderField" (parámetro "@field")
        /// </summary>
        /// <param name="FieldName">Nombre del campo por el que se ordenará en la petición</param>
        public void AddOrderField(string FieldName)
        {
            AddOrderField(FieldName, GetOptions_OrderField.FieldOrderType.Default);
        }

        /// <summary>
        /// Añade un campo de ordenación a partir de la clase "GetOptions_OrderField" (parámetro "@field")
        /// </summary>
        /// <param name="FieldName">Nombre del campo por el que se ordenará en la petición</param>
        /// <param name="SortOrder">Indica si queremos ordenar por el campo especificado de manera ascendente o descendente</param>
        public void AddOrderField(string FieldName, string SortOrder)
        {
            // An empty or null sort order gives Default. Only "desc", in any case and with
            // surrounding spaces, gives Descending; any other text, such as "descending" or
            // "down", gives Ascending.
            AddOrderField(new GetOptions_OrderField(FieldName, string.IsNullOrEmpty(SortOrder) ? GetOptions_OrderField.FieldOrderType.Default : (SortOrder.ToLower().Trim() == "desc" ? GetOptions_OrderField.FieldOrderType.Descending : GetOptions_OrderField.FieldOrderType.Ascending)));
        }

        /// <summary>
        /// Añade un campo de ordenación a partir de la clase "GetOptions_OrderField" (parámetro "@field")
        /// </summary>
        /// <param name="FieldName">Nombre del campo por el que se ordenará en la petición</param>
        /// <param name="SortOrder">Indica si queremos ordenar por el campo especificado de manera ascendente o descendente</param>
        public void AddOrderField(string FieldName, GetOptions_OrderField.FieldOrderType SortOrder)
        {
            AddOrderField(new GetOptions_OrderField(FieldName, SortOrder));
        }

        /// <summary>
        /// Este parámetro especifica el campo / los campos por los que se ordenarán los registros devueltos en la petición
        /// </summary>
        /// <param name="field">Orden de los campos por el que se retornarán los registros de la tabla solicitada</param>
        public void AddOrderField(GetOptions_OrderField field)
        {
            _AddOrderField(field);
        }

        /// <summary>
        /// Este parámetro especifica cuántos registros como máximo se retornarán en la petición
        /// </summary>
        /// <param name="CantidadRegistros">Número máximo de registros a retornar en la petición</param>
        public void SetLimit(int CantidadRegistros)
        {
            _SetLimit(new GetOptions_Limit(CantidadRegistros));
        }

        /// <summary>
        /// Este parámetro especifica cuántos registros como máximo se retornarán en la petición y a partir de qué registro
        /// </summary>
        /// <param name="CantidadRegistros">Número máximo de registros a retornar en la petición</param>
        /// <param name="From">Número de registro a partir del cual se devuelven los datos</param>
        public void SetLimit(int CantidadRegistros, int From)
        {
            _SetLimit(new GetOptions_Limit(CantidadRegistros, From));
        }

        /// <summary>
        /// Este parámetro especifica cuántos registros como máximo se retornarán en la petición y a partir de qué registro
        /// </summary>
        /// <param name="From">Número de registro a partir del cual se devuelven los datos</param>
        public void SetLimitFrom(int From)
        {
            // Keeps the current Count and only replaces the start record. A new limit object is
            // assigned in place of the old one.
            _SetLimit(new GetOptions_Limit(Limite.Count, From));
        }

        /// <summary>
        /// Este parámetro especifica cuántos registros como máximo se retornarán en la petición y a partir de qué registro
        /// </summary>
        /// <param name="limit">Límite de registros que se devolverán en la petición</param>
        public void SetLimitFrom(GetOptions_Limit limit)
        {
            _SetLimit(limit);
        }

        /// <summary>
        /// Con este parámetro se retornarán, además de los filtros obligatorios y los que el usuario de las bibliotecas añada, todos los registros donde el campo "Deleted" sea diferente de "1"
        /// </summary>
        public void SetShowNoDeletedFilter()
        {
            // This only sets ShowDeletedRows to false. The extra filter on "Deleted" is added later
            // in GetDictionary.
            ShowDeletedRows = false;
        }

        /// <summary>
        /// Se añade un filtro con nombre "FilterName" con los filtros "AND" indicados
        /// </summary>
        /// <param name="filtername">Un string con el nombre del filtro. Se utiliza para poder tener varios filtros en una misma petición y para poder sobreescribirlos</param>
        /// <param name="tipo">Indica el modo en que se juntarán los distintos filtros de un mismo nombre (AND u OR)</param>
        /// <param name="FiltrosAnd">Un List Of FilterDetails con los filtros que queremos añadir. Estos filtros se añadirán a los anteriores (si existen) con AND</param>
        public void AddFilter(string filtername, FilterType tipo, List<FilterDetails> FiltrosAnd, List<FilterDetails> FiltrosOr)
        {
            _AddFiltersToFilter(filtername, tipo, FiltrosAnd, FiltrosOr);
        }

        /// <summary>
        /// Se añaden los filtros indicados al filtro con nombre "FilterName", con AND
        /// </summary>
        /// <param name="filtername">Nombre del fitlro que queremos modificar/crear</param>
        /// <param name="filtros">Listado de filtros a añadir al filtro en cuestión, con AND</param>
        public void AddAndFiltersToFilter(string filtername, List<FilterDetails> filtros)
        {
            _AddFiltersToFilter(filtername, FilterType.And, filtros, new List<FilterDetails>());
        }

        /// <summary>
        /// Se añaden los filtros indicados al filtro con nombre "FilterName", con OR
        /// </summary>
        /// <param name="filtername">Nombre del fitlro que queremos modificar/crear</param>
        /// <param name="filtros">Listado de filtros a añadir al filtro en cuestión, con OR</param>
        public void AddOrFiltersToFilter(string filtername, List<FilterDetails> filtros)
        {
            // The OR filters are added to a group whose type is And. The type only applies when
            // the group is new; an existing group keeps its own type.
            _AddFiltersToFilter(filtername, FilterType.And, new List<FilterDetails>(), filtros);
        }

        /// <summary>
        /// Se añaden los filtros indicados al filtro con nombre "FilterName", con un orden de unión de los filtros indicado en "FiltrosAnd" y en "FiltrosOr"
        /// </summary>
        /// <param name="filtername">Nombre del fitlro que queremos modificar/crear</param>
        /// <param name="FiltrosAnd">Listado de filtros a añadir al filtro en cuestión, con AND</param>
        /// <param name="FiltrosOr">Listado de filtros a añadir al filtro en cuestión, con OR</param>
        public void AddFiltersToFilter(string filtername, List<FilterDetails> FiltrosAnd, List<FilterDetails> FiltrosOr)
        {
            _AddFiltersToFilter(filtername, FilterType.And, FiltrosAnd, FiltrosOr);
        }

        /// <summary>
        /// Añade un campo a los que se retornarán en la petición
        /// </summary>
        public void AddFieldToReturn(string field)
        {
            // Duplicate checks are ordinal and case sensitive, so "Id" and "id" are kept as two
            // fields.
            if (!FieldsToReturn.Contains(field))
                FieldsToReturn.Add(field);
        }

        /// <summary>
        /// Añade multiples campos a los que se retornarán en la petición
        /// </summary>
        public void AddFieldsToReturn(string fields)
        {
            // Splits on commas and drops empty pieces, so "a,,b," adds two fields. Spaces are not
            // trimmed: "a, b" adds "a" and " b".
            foreach (string field in fields.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
                if (!FieldsToReturn.Contains(field))
                    FieldsToReturn.Add(field);
        }

        /// <summary>
        /// Limpia la colección de campos a retornar
        /// </summary>
        public void ClearFieldsToReturn()
        {
            FieldsToReturn.Clear();
            // Assigning a new list matters when a clone shares the old list with this object. The
            // Clear before it still empties that shared list.
            FieldsToReturn = new List<string>();
        }

        /// <summary>
        /// Elimina un campo a los que se retornarán en la petición
        /// </summary>
        public void RemoveFieldToReturn(string field)
        {
            if (FieldsToReturn.Contains(field))
                FieldsToReturn.Remove(field);
        }

        /// <summary>
        /// Este método es utilizado en el caso de que se quiera sustituir algún valor del filtro para opciones específicas de este.
        /// Además del valor, se pasan los Options con los que se ha inicializado la clase.
        /// </summary>
        /// <param name="accion">Delegado con la acción a realizar</param>
        public void SetReplaceStringInFiltersDelegate(ReplaceFilterStringDelegate accion)
        {
            _ReplaceStringInFilterDelegate = accion;
        }
        
        #endregion

        /// <summary>
        /// Obtiene un Diccionario con los datos de la totalidad de la clase para el envío a la aplicación remota
        /// </summary>
        /// <returns>Un Diccionario con los datos de la totalidad de la clase para el envío a la aplicación remota</returns>
        public Dictionary<string, object> GetDictionary()
        {
            Dictionary<string, object> retorno = new Dictionary<string, object>();

            // With no filters at all and deleted rows shown, no "f" key is sent.
            if (_Filtros.Count > 0 || !ShowDeletedRows)
            {
                // Mutates this object. Every call appends another "Deleted" condition to the
                // "CSLibDeleted" group, so calling GetDictionary twice sends the condition twice.
                if (!ShowDeletedRows)
                {
                    FilterDetails filtro = new FilterDetails();
                    filtro.FieldName = "Deleted";
                    filtro.Operator = FilterOperator.NotEqual;
                    filtro.FieldValue = "1";
                    List<FilterDetails> listafiltros = new List<FilterDetails>();
                    listafiltros.Add(filtro);
                    AddFilter("CSLibDeleted", FilterType.And, listafiltros, new List<FilterDetails>());
                }
                List<Dictionary<string, object>> filtros = new List<Dictionary<string, object>>();
                foreach (GetOptions_Filter filtro in Filtros)
                {
                    Dictionary<string, object> dfiltro = new Dictionary<string, object>();
                    dfiltro.Add("tipo", (filtro.Tipo == FilterType.And ? "and" : "or"));
                    if (filtro.FiltrosAnd.Count > 0)
                    {
                        List<Dictionary<string, object>> listaand = new List<Dictionary<string, object>>();
                        foreach (FilterDetails filtroand in filtro.FiltrosAnd)
                        {
                            // The delegate is stored on the FilterDetails objects themselves and
                            // stays there after this call, including in any clone that shares
                            // those objects.
                            if (_ReplaceStringInFilterDelegate != null)
                                filtroand.SetReplaceStringDelegate(_ReplaceStringInFilterDelegate);
                            listaand.Add(filtroand.GetDictionary());
                        }
                        // The AND and OR keys are left out when their lists are empty; the "tipo"
                        // key is always present.
                        dfiltro.Add("FiltroAND", listaand);
                    }
                    if (filtro.FiltrosOr.Count > 0)
                    {
                        List<Dictionary<string, object>> listaor = new List<Dictionary<string, object>>();
                        foreach (FilterDetails filtroor in filtro.FiltrosOr)
                        {
                            if (_ReplaceStringInFilterDelegate != null)
                                filtroor.SetReplaceStringDelegate(_ReplaceStringInFilterDelegate);
                            listaor.Add(filtroor.GetDictionary());
                        }
                        dfiltro.Add("FiltroOR", listaor);
                    }
                    filtros.Add(dfiltro);
                }
                retorno.Add("f", filtros);
            }
            
            if (OrderFields.Count > 0)
            {
                List<object> ordenes = new List<object>();
                foreach (GetOptions_OrderField order in OrderFields)
                    ordenes.Add(order.GetOrderObject());
                retorno.Add("o", ordenes);
            }
            // A Count of 0 or -1 (the default) omits "nr" completely, so a start record set
            // without a count is never sent.
            if (Limite.Count > 0)
                retorno.Add("nr", Limite.GetDictionary());
            if (FieldsToReturn.Count > 0)
                retorno.Add("fields", string.Join(",",FieldsToReturn.ToArray()));
            // Always sent. Any value other than Or is sent as "AND".
            retorno.Add("mu", (JoinMultipleFiltersMode == FilterType.Or ? "OR" : "AND"));

            return retorno;
        }

        /// <summary>
        /// Este método obtiene los datos serializados de la clase (proceso de serializar, es decir, pasar un objeto a un binario)
        /// </summary>
        [SecurityPermissionAttribute(SecurityAction.Demand, SerializationFormatter = true)]
        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            if (info == null)
                throw new System.ArgumentNullException("info");
            // Writes every public instance property, so each property value must itself be
            // serializable.
            var props = this.GetType().GetProperties(BindingFlags.Instance | BindingFlags.Public);
            foreach (PropertyInfo prop in props)
                info.AddValue(prop.Name, prop.GetValue(this, null));
        }

        /// <summary>
        /// Copia la clase en otra
        /// </summary>
        /// <returns>Una copia clonada de esta clase</returns>
        public object Clone()
        {
            // Shallow copy. The filter, sort and field lists, the limit and the delegate are
            // shared with the original, so adding to one also adds to the other.
            return this.MemberwiseClone();
        }

        #region Funciones internas

        void _SetLimit(GetOptions_Limit limit)
        {
            Limite = limit;
        }

        void _AddOrderField(GetOptions_OrderField field)
        {
            // Sort fields with a null or empty name are dropped without an error. The same name
            // can be added more than once.
            if (!string.IsNullOrEmpty(field.FieldName))
                OrderFields.Add(field);
        }

        void _AddFiltersToFilter(string filtername, FilterType tipo, List<FilterDetails> FiltrosAnd, List<FilterDetails> FiltrosOr)
        {
            GetOptions_Filter filtro = null;
            int posicion = 0;
            foreach (GetOptions_Filter data in Filtros)
            {
                // Names are matched with a culture-sensitive CompareTo, not ordinal equality. A
                // null Nombre in an existing group throws here.
                if (data.Nombre.CompareTo(filtername) == 0)
                {
                    filtro = data;
                    break;
                }
                posicion++;
            }
            // -1 marks a new group to append. An existing group is a reference in the list, so the
            // indexed write back stores the same object again.
            if (filtro == null)
            {
                filtro = new GetOptions_Filter(filtername, tipo);
                posicion = -1;
            }
            // Null lists throw here; empty lists are allowed.
            if (FiltrosAnd.Count > 0)
                filtro.AddAndFilters(FiltrosAnd);

            if (FiltrosOr.Count > 0)
                filtro.AddOrFilters(FiltrosOr);
            
            if (posicion == -1)
                Filtros.Add(filtro);
            else
                Filtros[posicion] = filtro;
        }

        #endregion
    }
}
