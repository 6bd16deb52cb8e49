// Stand-in for the sync web service: the state it keeps in memory, read from Datos.json.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using ZensaLor.Classes;

namespace SyncService
{
    public class DatosServicio
    {
        public string Version = "";
        public string IdiomaPorDefecto = "es";
        public Dictionary<string, AppDatos> Apps = new Dictionary<string, AppDatos>();
        public Dictionary<string, UsuarioDatos> Usuarios = new Dictionary<string, UsuarioDatos>();
        public List<Dictionary<string, string>> Conexiones = new List<Dictionary<string, string>>();
        public Dictionary<string, Dictionary<string, string>> Errores = new Dictionary<string, Dictionary<string, string>>();

        public static DatosServicio Cargar(string fichero)
        {
            DatosServicio d = JsonConvert.DeserializeObject<DatosServicio>(File.ReadAllText(fichero));
            foreach (TablaDatos t in d.Apps.Values.SelectMany(a => a.Tablas.Values))
                foreach (var valores in t.Registros)
                    t.Filas.Add(new Fila { LSD = ++t.UltimoLSD, Valores = valores });
            return d;
        }
    }

    public class AppDatos
    {
        public string Key = "";
        public string IV = "";
        public Dictionary<string, TablaDatos> Tablas = new Dictionary<string, TablaDatos>();
    }

    public class TablaDatos
    {
        public Dictionary<string, GetAppTables_FieldClass> Campos = new Dictionary<string, GetAppTables_FieldClass>();
        /// <summary>
        /// Registros iniciales del fichero; en marcha la tabla vive en Filas.
        /// </summary>
        public List<Dictionary<string, string>> Registros = new List<Dictionary<string, string>>();

        [JsonIgnore] public List<Fila> Filas = new List<Fila>();
        [JsonIgnore] public long UltimoLSD = 0;

        public string CampoPK { get { return Campos.Where(c => c.Value.PK).Select(c => c.Key).FirstOrDefault(); } }
    }

    /// <summary>
    /// Un registro y la marca de sincronización (LSD) de su último cambio.
    /// </summary>
    public class Fila
    {
        public long LSD;
        public Dictionary<string, string> Valores = new Dictionary<string, string>();

        public string Valor(string campo)
        {
            string v;
            return Valores.TryGetValue(campo, out v) && v != null ? v : "";
        }
    }

    public class UsuarioDatos
    {
        public string Password = "";
        public string ApiKey = "";
        public string ApiSecret = "";
        public Dictionary<string, string> Acceso = new Dictionary<string, string>();
        public Dictionary<string, Dictionary<string, string>> AccesoApps = new Dictionary<string, Dictionary<string, string>>();
        public Dictionary<string, string> Datos = new Dictionary<string, string>();
        public Dictionary<string, Dictionary<string, string>> ConfigApps = new Dictionary<string, Dictionary<string, string>>();
    }
}
