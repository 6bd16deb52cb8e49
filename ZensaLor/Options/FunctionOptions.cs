using ZensaLor.Options;

namespace ZensaLor.Options
{
    /// <summary>
    /// Con este parámetro obtendremos los distintos tipos de parámetros aplicables en la petición
    /// </summary>
    public class FunctionOptions
    {
        /// <summary>
        /// Este parámetro indica qué valores queremos obtener en la respuesta opcionalmente
        /// </summary>
        public ReturnModeEnum ReturnMode
        {
            get { return _ReturnMode; }
            set { _ReturnMode = value; }
        }
        /// <summary>
        /// UnkNown means the mode is not sent, and the remote side's default applies.
        /// </summary>
        ReturnModeEnum _ReturnMode = ReturnModeEnum.UnkNown;

        /// <summary>
        /// Este parámetro indica en qué formato queremos obtener la respuesta
        /// </summary>
        public ReturnFormatEnum ReturnFormat
        {
            get { return _ReturnFormat; }
            set { _ReturnFormat = value; }
        }
        ReturnFormatEnum _ReturnFormat = ReturnFormatEnum.UnkNown;

        /// <summary>
        /// Indica si los datos enviados en la petición se pasan en base 64 o no
        /// </summary>
        public bool DataToSaveIsInBase64Format { get; set; }

        /// <summary>
        /// Only the three-argument constructor that takes the format first does the work; every
        /// other overload only reorders its arguments for it.
        /// </summary>
        public FunctionOptions() : this(ReturnFormatEnum.UnkNown) { }
        public FunctionOptions(ReturnModeEnum rmode) : this(ReturnFormatEnum.UnkNown, rmode) { }
        public FunctionOptions(ReturnFormatEnum rformat) : this(rformat, ReturnModeEnum.UnkNown) { }
        public FunctionOptions(ReturnModeEnum rmode, ReturnFormatEnum rformat) : this(rformat, rmode, false) { }
        public FunctionOptions(ReturnFormatEnum rformat, ReturnModeEnum rmode) : this(rformat, rmode, false) { }
        public FunctionOptions(ReturnModeEnum rmode, ReturnFormatEnum rformat, bool dataisbase64) : this(rformat, rmode, dataisbase64) { }

        public FunctionOptions(ReturnFormatEnum rformat, ReturnModeEnum rmode, bool dataisbase64)
        {
            _Inicializar(rmode, rformat, dataisbase64);
        }

        public System.Collections.Generic.Dictionary<string, string> GetStringOptions()
        {
            System.Collections.Generic.Dictionary<string, string> innerretorno = new System.Collections.Generic.Dictionary<string, string>();
            // Any value outside the four known modes, such as a cast integer, leaves sretorno
            // empty, and then "r" is not sent.
            if (ReturnMode != ReturnModeEnum.UnkNown)
            {
                string sretorno = "";
                switch (ReturnMode)
                {
                    case ReturnModeEnum.Normal: sretorno = "normal"; break;
                    case ReturnModeEnum.Minimal: sretorno = "min"; break;
                    case ReturnModeEnum.Extended: sretorno = "ext"; break;
                    case ReturnModeEnum.None: sretorno = "none"; break;
                }
                if (!string.IsNullOrEmpty(sretorno))
                    innerretorno.Add("r", sretorno);
            }
            if (ReturnFormat != ReturnFormatEnum.UnkNown)
            {
                string sformato = "";
                switch (ReturnFormat)
                {
                    case ReturnFormatEnum.JSON: sformato = "json"; break;
                    case ReturnFormatEnum.Text: sformato = "txt"; break;
                    case ReturnFormatEnum.XML: sformato = "xml"; break;
                }
                // The format key "f" is separate from the "f" used in the records dictionary. It
                // is left out for UnkNown and for values outside the enum.
                if (!string.IsNullOrEmpty(sformato))
                    innerretorno.Add("f", sformato);
            }
            // Always sent, as "1" or "0".
            innerretorno.Add("b64", (DataToSaveIsInBase64Format ? "1" : "0"));
            return innerretorno;
        }

        void _Inicializar(ReturnModeEnum rmode, ReturnFormatEnum rformat, bool dataisbase64)
        {
            ReturnMode = rmode;
            ReturnFormat = rformat;
            DataToSaveIsInBase64Format = dataisbase64;
        }

        /// <summary>
        /// Indica qué valores se quieren obtener opcionalmente (más allá de los predeterminados)
        /// </summary>        
        public enum ReturnModeEnum
        {
            /// <summary>
            /// Retorna todos los campos de la tabla
            /// </summary>
            Normal = 0,
            /// <summary>
            /// Retorna el mínimo número de campos de la tabla
            /// </summary>
            Minimal = 1,
            /// <summary>
            /// Retorna la información extendida
            /// </summary>
            Extended = 2,
            /// <summary>
            /// No se retorna ningún valor
            /// </summary>
            None = 3,
            /// <summary>
            /// 99 keeps "not set" apart from the modes the remote side knows; only those four are
            /// sent.
            /// </summary>
            UnkNown = 99,
            All = Normal,
            FieldValue = Minimal,
            AFFECTED_RECORDS = Extended,
            ByDefault = UnkNown
        }

        /// <summary>
        /// Indica en qué formato se retornarán los datos de la petición
        /// </summary>
        public enum ReturnFormatEnum
        {
            JSON = 0,
            XML = 1,
            Text = 2,
            UnkNown = 99
        }
    }
}
