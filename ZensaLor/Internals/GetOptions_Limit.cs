using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using ZensaLor.Options;
using System.Reflection;
using System.Security.Permissions;
using ZensaLor.Internals;
using System.ComponentModel;

namespace ZensaLor.Internals
{
    /// <summary>
    /// Record count and start position. -1 for either value means "not set".
    /// </summary>
    [Serializable()]
    public class GetOptions_Limit : ISerializable
    {
        #region Constructores

        public GetOptions_Limit() : this(-1)
        {
        }

        /// <summary>
        /// A start of -1 means GetDictionary leaves out the "f" key.
        /// </summary>
        public GetOptions_Limit(int count) : this(count, -1)
        {
        }

        public GetOptions_Limit(int count, int from)
        {
            Count = count;
            From = from;
        }
        #endregion

        #region Propiedades

        [Description("Cantidad de registros a retornar")]
        public int Count
        {
            get { return _Count; }
            set { _Count = value; }
        }
        int _Count = -1;

        [Description("Número de registro a partir del cual se devuelven datos")]
        public int From
        {
            get { return _From; }
            set { _From = value; }
        }
        int _From = -1;

        #endregion

        #region Serializacion binaria

        /// <summary>
        /// Este constructor se utiliza en la deserialización (obtener un objeto a partir de un Byte[])
        /// </summary>
        protected GetOptions_Limit(SerializationInfo info, StreamingContext context)
        {
            if (info == null)
                throw new System.ArgumentNullException("info");

            var props = this.GetType().GetProperties(BindingFlags.Instance | BindingFlags.Public);
            foreach (PropertyInfo prop in props)
                prop.SetValue(this, info.GetValue(prop.Name, prop.PropertyType), null);
        }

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
        /// Obtiene la visión en texto de la clase
        /// </summary>
        public override string ToString()
        {
            // A start of 0 or less is not shown; for example (10, 20) gives "20, 10" and (10, -1)
            // gives "10".
            return (From > 0 ? From.ToString() + ", " : "") + Count.ToString();
        }

        /// <summary>
        /// Obtiene el diccionario de datos por el cual se rellenará el Dictionary de la petición
        /// </summary>
        public Dictionary<string, string> GetDictionary()
        {
            Dictionary<string, string> retorno = new Dictionary<string, string>();
            // A count of 0 or less is sent as 1000. The options class only sends a limit when
            // Count is greater than 0, so this fallback shows up only when GetDictionary is called
            // directly.
            retorno.Add("n", (Count > 0 ? Count.ToString() : "1000"));
            // A start of 0 is sent, unlike in ToString; only negative values leave it out.
            if (From >= 0)
                retorno.Add("f", From.ToString());
            return retorno;
        }
    }
}
