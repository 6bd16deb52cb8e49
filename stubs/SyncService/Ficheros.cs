// Stand-in for the sync web service: files (by FileConfigID) and application updates, kept in memory.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using static ZensaLor.Classes.ConstantesCS;

namespace SyncService
{
    public class Fichero
    {
        public string Nombre = "";
        public string Mime = "";
        public string SHA = "";
        public byte[] Contenido = new byte[0];
        public Dictionary<string, string> Campos = new Dictionary<string, string>();
        public int Descargas;
        public bool DescargaOK;
    }

    public class VersionGuardada : Fichero
    {
        public string App = "";
        public string Modulo = "";
        public Version Version;
        public bool Beta;
        public string TipoFichero = "";
        public string Extension = "";
        public string UpdateInfo = "";
        public string ChangeLog = "";
        public string Description = "";
        public DateTime ReleaseDate;
    }

    public partial class Servicio
    {
        private readonly Dictionary<string, MemoryStream> _Subidas = new Dictionary<string, MemoryStream>();

        /// <summary>
        /// App/FileConfigID -> nombre -> fichero.
        /// </summary>
        public Dictionary<string, Dictionary<string, Fichero>> Ficheros { get; } = new Dictionary<string, Dictionary<string, Fichero>>();
        public List<VersionGuardada> Versiones { get; } = new List<VersionGuardada>();

        private static string _SHA(byte[] contenido)
        {
            using (var sha = SHA1.Create())
                return BitConverter.ToString(sha.ComputeHash(contenido)).Replace("-", "").ToLower();
        }

        /// <summary>
        /// Une la parte WSFilePart a la subida WSFileID (la primera parte la abre). Antes de la
        /// última parte, o con un WSFileID desconocido, devuelve la respuesta que toca; en la
        /// última devuelve null y deja el fichero entero en contenido.
        /// </summary>
        private object _UnirParte(JObject otros, string base64, ref string fileID, out byte[] contenido)
        {
            contenido = null;
            byte[] parte = Convert.FromBase64String(base64);
            if ((int)otros["WSFilePart"] == 1)
            {
                fileID = Guid.NewGuid().ToString("N");
                _Subidas[fileID] = new MemoryStream();
            }
            else if (!_Subidas.ContainsKey(fileID))
            {
                return _ResSubida(CS_ERR_SAVE_UNKNOWN, false, "", "", "WSFileID desconocido", null, "", "");
            }
            _Subidas[fileID].Write(parte, 0, parte.Length);
            if ((int)otros["WSFilePart"] < (int)otros["WSTotalFileParts"])
            {
                return _ResSubida(CS_ERR_OK, false, fileID, "", "", new List<Dictionary<string, string>>(), "", "");
            }
            contenido = _Subidas[fileID].ToArray();
            _Subidas.Remove(fileID);
            return null;
        }

        /// <summary>
        /// La parte WSFilePart (desde 1) de WSSizeOfPart bytes; al servir la última cuenta la
        /// descarga y, si se pide con SetDownloadOK, la marca como correcta.
        /// </summary>
        private object _ParteDescarga(Fichero f, JObject otros)
        {
            long tam = (long)otros["WSSizeOfPart"];
            long desde = ((int)otros["WSFilePart"] - 1) * tam;
            int largo = (int)Math.Max(0, Math.Min(tam, f.Contenido.Length - desde));
            if (desde + largo >= f.Contenido.Length)
            {
                f.Descargas++;
                f.DescargaOK |= otros["SetDownloadOK"] != null && (bool)otros["SetDownloadOK"];
            }
            return Res(CS_ERR_OK, "RES", new Dictionary<string, object>
            {
                { "Size", f.Contenido.LongLength }, { "Mime", f.Mime }, { "SHA", f.SHA }, { "Name", f.Nombre },
                { "FileData", Convert.ToBase64String(f.Contenido, (int)desde, largo) }
            });
        }

        private static object _ResSubida(int err, bool terminado, string fileID, string sha, string errsave, List<Dictionary<string, string>> guardado, string regFileID, string lsd)
        {
            return Res(err, "RES", new Dictionary<string, object>
            {
                { "Finished", terminado }, { "FileID", fileID }, { "SHA", sha }, { "ERRSAVE", errsave },
                { "SAVERESULT", guardado }, { "RegFileID", regFileID }, { "LSD", lsd }
            });
        }

        private object _OperacionFicheros(string operacion, Llamada ll)
        {
            string clave = ll.AppName + "/" + ll.Par("FileConfigID");
            Dictionary<string, Fichero> ficheros;
            if (!Ficheros.TryGetValue(clave, out ficheros))
                Ficheros[clave] = ficheros = new Dictionary<string, Fichero>();
            Fichero f;
            ficheros.TryGetValue(ll.Par("FileName"), out f);
            string datos = ll.Descifrar(ll.Par("Data"));
            var campos = string.IsNullOrEmpty(datos) || datos == "null" ? new Dictionary<string, string>() : JsonConvert.DeserializeObject<Dictionary<string, string>>(datos);

            switch (operacion)
            {
                case "UploadFile":
                    return _SubirFichero(ll, ficheros, campos);
                case "DownloadFile":
                    return f == null ? Res(CS_ERR_GET_UNKNOWN) : _ParteDescarga(f, JObject.Parse(ll.Par("OtherJSONData")));
                case "FileExists":
                    return Res(CS_ERR_OK, "RES", new Dictionary<string, object>
                    {
                        { "Exists", f != null }, { "Size", f?.Contenido.LongLength ?? 0 }, { "Mime", f?.Mime ?? "" }, { "SHA", f?.SHA ?? "" }, { "Name", ll.Par("FileName") }
                    });
                case "DeleteFile":
                    return ficheros.Remove(ll.Par("FileName")) ? Res(CS_ERR_OK, "RES", RES_ERR_OK.ToString()) : Res(CS_ERR_GET_UNKNOWN);
                case "GetListOfFiles":
                    return Res(CS_ERR_OK, "RES", ficheros.Values
                        .Where(x => campos.All(c => x.Campos.ContainsKey(c.Key) && x.Campos[c.Key] == c.Value))
                        .Select(x => new Dictionary<string, object> { { "Size", x.Contenido.LongLength }, { "Mime", x.Mime }, { "SHA", x.SHA }, { "Name", x.Nombre } }).ToList());
                default:
                    throw new ArgumentException("Operación desconocida: " + operacion);
            }
        }

        /// <summary>
        /// Al terminar la subida guarda el fichero y, si las opciones nombran una tabla, un
        /// registro con los datos, el FileID en FieldName, el tipo MIME en MimeFieldName y las
        /// acciones permitidas (ModoAccion) en ActionsFieldName.
        /// </summary>
        private object _SubirFichero(Llamada ll, Dictionary<string, Fichero> ficheros, Dictionary<string, string> campos)
        {
            JObject otros = JObject.Parse(ll.Par("OtherJSONData"));
            string fileID = (string)otros["WSFileID"];
            byte[] contenido;
            object parcial = _UnirParte(otros, ll.Descifrar(ll.Par("FileData")), ref fileID, out contenido);
            if (parcial != null)
                return parcial;

            var f = new Fichero { Nombre = ll.Par("FileName"), Mime = System.Web.MimeMapping.GetMimeMapping(ll.Par("FileName")), Contenido = contenido, SHA = _SHA(contenido), Campos = campos };
            ficheros[f.Nombre] = f;

            var guardado = new List<Dictionary<string, string>>();
            string tabla = (string)otros["TableName"] ?? "", regFileID = "", lsd = "";
            if (tabla != "")
            {
                TablaDatos t;
                Fila fila = null;
                var registro = new Dictionary<string, string>(campos);
                if ((string)otros["FieldName"] != "") registro[(string)otros["FieldName"]] = fileID;
                if ((string)otros["MimeFieldName"] != "") registro[(string)otros["MimeFieldName"]] = f.Mime;
                if (!string.IsNullOrEmpty((string)otros["ActionsFieldName"])) registro[(string)otros["ActionsFieldName"]] = (string)otros["ModoAccion"];
                int sta = ll.App.Tablas.TryGetValue(tabla, out t) ? _GuardarRegistro(t, registro, "InsertRecords", true, ll.Usuario, out fila) : RES_ERR_TABLE_NO_EDXISTS;
                if (sta != RES_ERR_OK)
                    return _ResSubida(CS_ERR_SAVE_UNKNOWN, false, fileID, "", "Error " + sta + " al guardar en " + tabla, null, "", "");
                guardado.Add(new Dictionary<string, string>(fila.Valores));
                regFileID = t.CampoPK == null ? "" : fila.Valor(t.CampoPK);
                lsd = fila.LSD.ToString();
            }
            return _ResSubida(CS_ERR_OK, true, fileID, f.SHA, "", guardado, regFileID, lsd);
        }

        /// <summary>
        /// "1.0" y "1.0.0.0" son la misma versión.
        /// </summary>
        private static Version _Version(string texto)
        {
            Version v = Version.Parse(texto);
            return new Version(v.Major, v.Minor, Math.Max(v.Build, 0), Math.Max(v.Revision, 0));
        }

        private IEnumerable<VersionGuardada> _Versiones(Llamada ll, string modulo)
        {
            bool betas = ll.Par("GetBetaUpdates") == "true" || ll.Par("IsBetaUpdate") == "true";
            return Versiones.Where(v => v.App == ll.AppName && v.Modulo == modulo && (betas || !v.Beta)).OrderByDescending(v => v.Version);
        }

        private static Dictionary<string, object> _Info(VersionGuardada v)
        {
            return new Dictionary<string, object>
            {
                { "IsBetaVersion", v.Beta }, { "IsBetaUpdate", v.Beta ? 1 : 0 }, { "ModuleID", v.Modulo }, { "UpdateFileType", v.TipoFichero },
                { "Version_Major", v.Version.Major }, { "Version_Minor", v.Version.Minor }, { "Version_Build", v.Version.Build }, { "Version_Revision", v.Version.Revision },
                { "ChangeLog", v.ChangeLog }, { "UpdateInfo", v.UpdateInfo }, { "Description", v.Description }, { "ReleaseDate", v.ReleaseDate }
            };
        }

        /// <summary>
        /// Las funciones UPD_*: una actualización de la app tiene Module vacío.
        /// </summary>
        private object _FuncionActualizaciones(string nombre, Llamada ll)
        {
            string modulo = ll.Par("Module");
            switch (nombre)
            {
                case "UPD_UploadAppModuleUpdate":
                    JObject otros = JObject.Parse(ll.Par("OtherJSONData"));
                    string fileID = (string)otros["WSFileID"];
                    byte[] contenido;
                    object parcial = _UnirParte(otros, ll.Par("FileData"), ref fileID, out contenido);
                    if (parcial != null)
                        return parcial;
                    var v = new VersionGuardada
                    {
                        App = ll.AppName, Modulo = modulo, Version = _Version(ll.Par("LocalVersion")), Beta = ll.Par("IsBetaUpdate") == "true",
                        TipoFichero = (string)otros["UpdateFileType"], Extension = (string)otros["Extension"], UpdateInfo = (string)otros["UpdateInfo"],
                        ChangeLog = (string)otros["ChangeLog"], Description = (string)otros["Description"], ReleaseDate = DateTime.Now,
                        Nombre = ll.AppName + (modulo == "" ? "" : "-" + modulo) + "-" + ll.Par("LocalVersion") + (string)otros["Extension"],
                        Contenido = contenido, SHA = _SHA(contenido)
                    };
                    v.Mime = System.Web.MimeMapping.GetMimeMapping(v.Nombre);
                    Versiones.RemoveAll(x => x.App == v.App && x.Modulo == v.Modulo && x.Version == v.Version);
                    Versiones.Add(v);
                    return _ResSubida(CS_ERR_OK, true, fileID, v.SHA, "", new List<Dictionary<string, string>>(), "", "");
                case "UPD_DownloadAppModuleUpdate":
                    var exacta = _Versiones(ll, modulo).FirstOrDefault(x => x.Version == _Version(ll.Par("ExactVersion")));
                    return exacta == null ? Res(CS_ERR_GET_UNKNOWN) : _ParteDescarga(exacta, JObject.Parse(ll.Par("OtherJSONData")));
                case "UPD_GetAllAppVersions":
                    return Res(CS_ERR_OK, "RES", _Versiones(ll, "").Select(_Info).ToList());
                case "UPD_GetAllAppModuleVersions":
                    return Res(CS_ERR_OK, "RES", _Versiones(ll, modulo).Select(_Info).ToList());
                case "UPD_GetAllAppModules":
                    return Res(CS_ERR_OK, "RES", Versiones.Where(x => x.App == ll.AppName && x.Modulo != "").Select(x => x.Modulo).Distinct()
                        .Select(m => _Versiones(ll, m).FirstOrDefault()).Where(x => x != null).ToDictionary(x => x.Modulo, _Info));
                case "UPD_GetAppLastUpdateInfo":
                case "UPD_GetAppModuleLastUpdateInfo":
                    var local = _Version(ll.Par(nombre == "UPD_GetAppLastUpdateInfo" ? "LocalVersion" : "LocalModuleVersion"));
                    var ultima = _Versiones(ll, modulo).FirstOrDefault(x => x.Version > local);
                    return ultima == null ? Res(CS_ERR_GET_UNKNOWN) : Res(CS_ERR_OK, "RES", _Info(ultima));
                default:
                    return Res(CS_ERR_GET_FUNC_ERROR);
            }
        }
    }
}
