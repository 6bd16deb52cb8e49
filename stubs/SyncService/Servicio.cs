// Stand-in for the sync web service: the operations, computed from the request and the state.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SoldeDor;
using static ZensaLor.Classes.ConstantesCS;

namespace SyncService
{
    /// <summary>
    /// Una llamada cifrada: la app, sus parámetros, el usuario autenticado y cómo descifrar los
    /// campos con la clave de la llamada.
    /// </summary>
    public class Llamada
    {
        public AppDatos App;
        public string AppName;
        public Dictionary<string, string> P;
        public string Usuario;
        public Func<string, string> Descifrar;

        public string Par(string nombre)
        {
            string v;
            return P.TryGetValue(nombre, out v) && v != null ? v : "";
        }
    }

    public partial class Servicio
    {
        private readonly object _Lock = new object();
        private readonly Dictionary<string, string> _Tokens = new Dictionary<string, string>();

        public DatosServicio Datos { get; private set; }
        /// <summary>
        /// Operaciones y funciones recibidas, en orden.
        /// </summary>
        public List<string> Llamadas { get; } = new List<string>();

        public Servicio(string ficheroDatos)
        {
            Datos = DatosServicio.Cargar(ficheroDatos);
        }

        public string Ejecutar(string operacion, Dictionary<string, string> p)
        {
            lock (_Lock)
            {
                var ll = new Llamada { P = p, Descifrar = s => s };
                Llamadas.Add(operacion);
                switch (operacion)
                {
                    case "GetWSVersion":
                        return Datos.Version;
                    case "GetErrorMessage":
                        string texto;
                        return _Mensajes(ll.Par("Language")).TryGetValue(ll.Par("ErrorNumber"), out texto) ? texto : "";
                    case "GetErrorMessageList":
                        return JsonConvert.SerializeObject(_Mensajes(ll.Par("Language")));
                    case "GetCCNUserAppConfig":
                        return JsonConvert.SerializeObject(_UserAppConfig(ll.Par("App"), ll.Par("User")));
                    case "DorraTroFunction":
                        return _Funcion(ll.Par("FunctionName"), ll.Par("Parameters"));
                    default:
                        return _Cifrada(operacion, p);
                }
            }
        }

        private static Dictionary<string, object> Res(int err, params object[] claves)
        {
            var d = new Dictionary<string, object> { { "ERR", err } };
            for (int i = 0; i + 1 < claves.Length; i += 2)
                d[(string)claves[i]] = claves[i + 1];
            return d;
        }

        private Dictionary<string, string> _Mensajes(string idioma)
        {
            Dictionary<string, string> m;
            if (!Datos.Errores.TryGetValue(idioma, out m) && !Datos.Errores.TryGetValue(Datos.IdiomaPorDefecto, out m))
                m = new Dictionary<string, string>();
            return m;
        }

        private object _UserAppConfig(string app, string usuario)
        {
            UsuarioDatos u;
            Dictionary<string, string> cfg;
            if (!Datos.Usuarios.TryGetValue(usuario, out u)) return Res(CS_ERR_CCN_NO_USER_EXISTS);
            if (!u.ConfigApps.TryGetValue(app, out cfg)) return Res(CS_ERR_CCN_NO_USERAPP_CONFIG);
            return Res(CS_ERR_OK, "CFG", cfg);
        }

        /// <summary>
        /// DorraTroFunction: los parámetros llegan como "Nombre::{json}".
        /// </summary>
        private string _Funcion(string nombre, string parametros)
        {
            string json = parametros.StartsWith(nombre + "::") ? parametros.Substring(nombre.Length + 2) : parametros;
            var p = JObject.Parse(json).Properties().ToDictionary(x => x.Name, x => x.Value.Type == JTokenType.String ? (string)x.Value : x.Value.ToString(Formatting.None));
            var ll = new Llamada { P = p, Descifrar = s => s, AppName = p.ContainsKey("AppName") ? p["AppName"] : p.ContainsKey("App") ? p["App"] : "" };
            Datos.Apps.TryGetValue(ll.AppName, out ll.App);
            Llamadas.Add(nombre);

            if (nombre.StartsWith("ServerGet"))
                return _Cifrada(nombre, p);
            if (ll.App == null)
                return JsonConvert.SerializeObject(Res(CS_ERR_APP_NOT_VALID));
            return JsonConvert.SerializeObject(_FuncionSinCifrar(nombre, ll));
        }

        private object _FuncionSinCifrar(string nombre, Llamada ll)
        {
            TablaDatos tabla;
            UsuarioDatos u;
            switch (nombre)
            {
                case "CS_GetAppTables":
                    return Res(CS_ERR_OK, "RES", ll.App.Tablas.ToDictionary(t => t.Key, t => t.Value.Campos));
                case "CS_GetAppTableDef":
                    return ll.App.Tablas.TryGetValue(ll.Par("TableName"), out tabla) ? Res(CS_ERR_OK, "RES", tabla.Campos) : Res(CS_ERR_GET_UNKNOWN);
                case "CS_GetAppTablesOnly":
                    return Res(CS_ERR_OK, "RES", ll.App.Tablas.Keys.ToList());
                case "CS_GetUserDataDetails":
                    return Datos.Usuarios.TryGetValue(ll.Par("UserName"), out u) ? Res(CS_ERR_OK, "RES", u.Datos) : Res(CS_ERR_SERVERF_NO_USER_FOUND);
                default:
                    return _FuncionActualizaciones(nombre, ll);
            }
        }

        /// <summary>
        /// Descifra EncString con la clave de la app y, con la clave de la llamada que trae, los
        /// campos y la respuesta. Con EncString vacío todo va en claro.
        /// </summary>
        private string _Cifrada(string operacion, Dictionary<string, string> p)
        {
            var ll = new Llamada { P = p, Descifrar = s => s };
            ll.AppName = ll.Par("AppName");
            if (!Datos.Apps.TryGetValue(ll.AppName, out ll.App))
                return JsonConvert.SerializeObject(Res(CS_ERR_APP_NOT_VALID));

            string key = null, iv = null;
            if (ll.Par("EncString") != "")
            {
                var enc = JsonConvert.DeserializeObject<Dictionary<string, string>>(TSyncCloud.DesencriptarTexto(ll.Par("EncString"), ll.App.Key, ll.App.IV));
                key = enc["key"];
                iv = enc["iv"];
                ll.Descifrar = s => TSyncCloud.DesencriptarTexto(s, key, iv);
            }

            object r;
            if (operacion == "LoginUser")
            {
                r = _Login(ll);
            }
            else
            {
                int err = _Autenticar(ll);
                r = err != CS_ERR_OK ? Res(err) : _Operacion(operacion, ll);
            }
            string json = JsonConvert.SerializeObject(r);
            return key == null ? json : TSyncCloud.EncriptarTexto(json, key, iv);
        }

        private Dictionary<string, string> _Auth(Llamada ll)
        {
            string auth = ll.Descifrar(ll.Par("AuthData"));
            return string.IsNullOrEmpty(auth) ? new Dictionary<string, string>() : JsonConvert.DeserializeObject<Dictionary<string, string>>(auth);
        }

        private object _Login(Llamada ll)
        {
            var auth = _Auth(ll);
            UsuarioDatos u;
            string usuario = auth.ContainsKey("user") ? auth["user"] : "";
            if (!Datos.Usuarios.TryGetValue(usuario, out u) || !auth.ContainsKey("pass") || auth["pass"] != u.Password)
                return Res(CS_ERR_LOGIN_ERROR);
            string token = Guid.NewGuid().ToString("N");
            _Tokens[token] = usuario;
            return Res(CS_ERR_OK, "TOK", token);
        }

        /// <summary>
        /// Un token de LoginUser, o la clave y el secreto de API de un usuario.
        /// </summary>
        private int _Autenticar(Llamada ll)
        {
            var auth = _Auth(ll);
            if (auth.Count == 0) return CS_ERR_USERDATA_EMPTY;
            string valor;
            if (auth.TryGetValue("token", out valor) && valor != "")
                return _Tokens.TryGetValue(valor, out ll.Usuario) ? CS_ERR_OK : CS_ERR_INVALID_TOKEN;
            if (auth.TryGetValue("apikey", out valor) && valor != "")
            {
                var u = Datos.Usuarios.FirstOrDefault(x => x.Value.ApiKey == valor);
                if (u.Value == null) return CS_ERR_NO_APIKEY;
                if (!auth.ContainsKey("apisecret") || auth["apisecret"] != u.Value.ApiSecret) return CS_ERR_APIKEY_SECRETMISSMATCH;
                ll.Usuario = u.Key;
                return CS_ERR_OK;
            }
            return CS_ERR_INVALID_TOKEN;
        }

        private object _Operacion(string operacion, Llamada ll)
        {
            UsuarioDatos u;
            Dictionary<string, string> acceso = Datos.Usuarios[ll.Usuario].Acceso;
            switch (operacion)
            {
                case "GetRecords":
                    return _GetRecords(ll);
                case "InsertRecords":
                case "UpdateRecords":
                case "DeleteRecords":
                    return _Guardar(operacion, ll);
                case "ServerGetAccessControlFieldOfUserAndApp":
                case "ServerGetAccessControlFieldOfUser":
                    if (!Datos.Usuarios.TryGetValue(ll.Par("UserName"), out u)) return Res(CS_ERR_SERVERF_NO_USER_FOUND);
                    acceso = u.Acceso;
                    if (operacion.EndsWith("AndApp") && !u.AccesoApps.TryGetValue(ll.Par("UserAppName"), out acceso))
                        return Res(CS_ERR_SERVERF_NO_APP_FOUND);
                    goto case "ServerGetAccessControlField";
                case "ServerGetAccessControlField":
                    string valor;
                    return acceso.TryGetValue(ll.Par("FieldToReturn"), out valor) ? Res(CS_ERR_OK, "VAL", valor) : Res(CS_ERR_GET_UNKNOWN);
                case "ServerGetConnectionDetails":
                    string campo = ll.Par("FieldOfConnection");
                    if (campo == "") return Res(CS_ERR_SERVERF_CONNDET_EMPTY);
                    var conexiones = Datos.Conexiones.Where(c => c.ContainsKey(campo)).ToList();
                    if (conexiones.Count == 0) return Res(CS_ERR_SERVERF_CONNDET_BADFIELD);
                    var conexion = conexiones.FirstOrDefault(c => c[campo] == ll.Par("ValueOfConnection"));
                    return conexion == null ? Res(CS_ERR_SERVERF_CONNDET_NODETS) : Res(CS_ERR_OK, "VAL", conexion);
                default:
                    return _OperacionFicheros(operacion, ll);
            }
        }

        private object _GetRecords(Llamada ll)
        {
            TablaDatos t;
            if (!ll.App.Tablas.TryGetValue(ll.Par("TableName"), out t)) return Res(CS_ERR_GET_UNKNOWN);
            long desde;
            long.TryParse(ll.Par("LastSyncTableID"), out desde);
            string opciones = ll.Descifrar(ll.Par("Options"));
            JObject o = string.IsNullOrEmpty(opciones) ? new JObject() : JObject.Parse(opciones);

            List<Fila> filas = t.Filas.Where(f => f.LSD > desde && Consultas.CumpleFiltros(f, o)).ToList();
            int filtradas = filas.Count;
            filas = Consultas.OrdenarYLimitar(filas, o);
            List<string> cabecera = o["fields"] != null ? ((string)o["fields"]).Split(',').ToList() : t.Campos.Keys.ToList();

            return Res(CS_ERR_OK, "LSD", t.UltimoLSD.ToString(), "CTR", t.Filas.Count.ToString(), "CFR", filtradas.ToString(), "NR", filas.Count.ToString(),
                "HD", cabecera, "VA", filas.Select(f => cabecera.Select(f.Valor).ToList()).ToList());
        }

        private object _Guardar(string operacion, Llamada ll)
        {
            TablaDatos t;
            ll.App.Tablas.TryGetValue(ll.Par("TableName"), out t);
            string datos = ll.Descifrar(ll.Par("Data"));
            var fo = JsonConvert.DeserializeObject<Dictionary<string, string>>(ll.Par("FunctionOptions") == "" ? "{}" : ll.Par("FunctionOptions"));
            if (fo.ContainsKey("b64") && fo["b64"] == "1")
                datos = Encoding.UTF8.GetString(Convert.FromBase64String(datos));
            bool modificar;
            bool.TryParse(ll.Par("ModifyIfExists"), out modificar);

            int global = RES_ERR_OK;
            var va = new List<Dictionary<string, string>>();
            foreach (var registro in JsonConvert.DeserializeObject<List<Dictionary<string, string>>>(datos))
            {
                Fila fila = null;
                int sta = t == null ? RES_ERR_TABLE_NO_EDXISTS : _GuardarRegistro(t, registro, operacion, modificar, ll.Usuario, out fila);
                if (sta != RES_ERR_OK && global == RES_ERR_OK) global = sta;
                va.Add(new Dictionary<string, string>
                {
                    { "ID", fila == null || t.CampoPK == null ? "" : fila.Valor(t.CampoPK) },
                    { "LSD", fila == null ? "" : fila.LSD.ToString() },
                    { "STA", sta.ToString() }
                });
            }
            return Res(CS_ERR_OK, "RES", global.ToString(), "VA", va);
        }

        private int _GuardarRegistro(TablaDatos t, Dictionary<string, string> registro, string operacion, bool modificar, string usuario, out Fila fila)
        {
            var valores = registro.Where(kv => t.Campos.ContainsKey(kv.Key)).ToDictionary(kv => kv.Key, kv => kv.Value ?? "");
            string pk = t.CampoPK;
            string id = pk != null && valores.ContainsKey(pk) ? valores[pk] : "";
            fila = id == "" ? null : t.Filas.FirstOrDefault(f => f.Valor(pk) == id);
            Fila existente = fila;
            bool viva = fila != null && fila.Valor("Deleted") != "1";
            if (valores.Count == 0) return RES_ERR_OBJDATA_NO_FIELDS_MAPPED;

            if (operacion == "InsertRecords")
            {
                if (viva && !modificar) return RES_ERR_ALREADY_EXISTS;
                if (!viva)
                {
                    existente = null;
                    if (id == "" && pk != null && t.Campos[pk].AutoGenPK)
                    {
                        long max = t.Filas.Select(f => { long n; return long.TryParse(f.Valor(pk), out n) ? n : 0; }).DefaultIfEmpty(0).Max();
                        valores[pk] = (max + 1).ToString();
                    }
                    if (t.Campos.ContainsKey("Deleted")) valores["Deleted"] = "0";
                    if (t.Campos.ContainsKey("CreationUserName")) valores["CreationUserName"] = usuario;
                }
            }
            else
            {
                if (!viva) return RES_ERR_OBJ_NO_EXISTS;
                if (operacion == "DeleteRecords")
                {
                    valores = new Dictionary<string, string> { { "Deleted", "1" } };
                    if (!t.Campos.ContainsKey("Deleted")) t.Filas.Remove(fila);
                }
            }

            if (t.Campos.Any(c => c.Value.NotNull && string.IsNullOrEmpty(valores.ContainsKey(c.Key) ? valores[c.Key] : existente?.Valor(c.Key))))
                return RES_ERR_SQL_ERR;

            if (existente == null)
            {
                if (fila != null) t.Filas.Remove(fila);
                fila = new Fila();
                t.Filas.Add(fila);
            }
            foreach (var kv in valores)
                fila.Valores[kv.Key] = kv.Value;
            if (t.Campos.ContainsKey("ModificationDateTime"))
                fila.Valores["ModificationDateTime"] = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
            fila.LSD = ++t.UltimoLSD;
            return RES_ERR_OK;
        }
    }
}
