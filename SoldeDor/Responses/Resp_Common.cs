using System;
using System.Collections.Generic;
using ZensaLor.Classes;

namespace SoldeDor.Responses
{
    // -------------------- RESPUESTAS --------------------


    internal abstract class RespuestaBase_Normal
    {
        /// <summary>
        /// Error code carried by every reply; subclasses add only the payload fields, so this field
        /// is present in all of them.
        /// </summary>
        public int ERR;
    }

    /// <summary>
    /// Adds no payload, so it reads just the error code from any reply.
    /// </summary>
    internal class Resp_AnyResponse_Normal : RespuestaBase_Normal
    {
        
    }
    /// <summary>
    /// TOK starts empty rather than null, so a reply without a token leaves an empty string.
    /// </summary>
    internal class Resp_Login_Normal : RespuestaBase_Normal
    {
        public string TOK = "";
    }
    internal class Resp_GetConnectionDetails_Normal : RespuestaBase_Normal
    {
        public Dictionary<string, string> VAL = new Dictionary<string, string>();
    }
    /// <summary>
    /// The counters and date arrive as strings, not numbers, so callers must parse them before
    /// comparing or adding.
    /// </summary>
    internal class Resp_GetRecords_Normal : RespuestaBase_Normal
    {
        public string LSD = ""; // LastSaveDateTime
        public string CTR = ""; //CountTotalRecords
        public string CFR = ""; //CountFilteredRecords
        public string NR = ""; //NumberOfRecords_Returned
        public List<string> HD = new List<string>(); // Header
        /// <summary>
        /// Each inner list is one record whose values follow the column order given in HD.
        /// </summary>
        public List<List<string>> VA = new List<List<string>>();
    }
    internal class Resp_GetUserAppConfig_Normal : RespuestaBase_Normal
    {
        public Dictionary<string, string> CFG = new Dictionary<string, string>();
    }
    internal class Resp_SaveRecords_Normal : RespuestaBase_Normal
    {
        public string RES = "";
        /// <summary>
        /// One dictionary per saved record, keyed by field name.
        /// </summary>
        public List< Dictionary<string, string>> VA = new List<Dictionary<string, string>>();
    }
    internal class Resp_UploadFile_Normal : RespuestaBase_Normal
    {
        public Resp_UploadFile_Record RES = new Resp_UploadFile_Record();
    }
    internal class Resp_DownloadFile_Normal : RespuestaBase_Normal
    {
        public Resp_DownloadFile_Record RES = new Resp_DownloadFile_Record();

    }
    internal class Resp_GetListOfFiles_Normal : RespuestaBase_Normal
    {
        /// <summary>
        /// Listing entries reuse the download record shape.
        /// </summary>
        public List<Resp_DownloadFile_Record> RES = new List<Resp_DownloadFile_Record>();

    }
    internal class Resp_DeleteFile_Normal : RespuestaBase_Normal
    {
        public string RES = "";
    }
    internal class Resp_FileExists_Normal : RespuestaBase_Normal
    {
        public Resp_FileExists_Record RES = new Resp_FileExists_Record();
    }
    internal class Resp_GetAppTables_Normal : RespuestaBase_Normal
    {
        /// <summary>
        /// Outer key is a table name, inner key a field name.
        /// </summary>
        public Dictionary<string, Dictionary<string, GetAppTables_FieldClass>>
            RES = new Dictionary<string, Dictionary<string, GetAppTables_FieldClass>>();
    }
    internal class Resp_GetAppTableDef_Normal : RespuestaBase_Normal
    {
        public Dictionary<string, GetAppTables_FieldClass>
            RES = new Dictionary<string, GetAppTables_FieldClass>();
    }
    internal class Resp_GetAppTablesOnly_Normal : RespuestaBase_Normal
    {
        public List<string>
            RES = new List<string>();
    }



    // -------------------- REGISTROS EN RESPUESTAS --------------------

    internal class Resp_UploadFile_Record
    {
        /// <summary>
        /// Finished is false by default, so a reply that omits it reads as not finished.
        /// </summary>
        public bool Finished;
        public string FileID = "";
        public string SHA = "";
        public string ERRSAVE = "";
        public List<Dictionary<string, string>> SAVERESULT = new List<Dictionary<string, string>>();
        public string RegFileID = ""; // Contiene el RegFileID que se creó en la tabla _tbsys_User_RegisterFile
        public string LSD = ""; // Última actualización de la tabla _tbsys_User_RegisterFile , generalmente el registro que se acaba de subir, ya que se trata de la tabla CS_TabCtrol_Arch
    }
    internal class Resp_DownloadFile_Record
    {
        /// <summary>
        /// Size is a long so files past the int range still fit.
        /// </summary>
        public long Size;
        public string Mime = "";
        public string SHA = "";
        public string FileData = "";
        public string Name = "";
    }
    internal class Resp_GetUpdateInfo_Record
    {
        public int Version_Major;
        public int Version_Minor;
        public int Version_Build;
        public int Version_Revision;
        public int IsBetaUpdate;
        public string ModuleID = ""; // Identificador del módulo del que se descarga la actualización
        public string UpdateFileType = ""; // ej: "zip" o "exe" // Combo
        public string ChangeLog = "";  // Notas de la versión // Memo
        public string UpdateInfo = ""; // Info que contenga el directorio principal del ZIP o en su defecto el .exe                        
        public string Description = ""; // Memo
        /// <summary>
        /// DateTime.MinValue stands for a release date the reply did not include.
        /// </summary>
        public DateTime ReleaseDate = DateTime.MinValue; // Smallfull
        /// <summary>
        /// These four limits are nullable but start at 0, so a missing value reads as 0 while an
        /// explicit null stays null.
        /// </summary>
        public int? MainApp_Max_Version_Major = 0; // Versión máxima a la que se le puede aplicar esta actualización: el identificador del proyecto se obtiene de ModuleID
        public int? MainApp_Max_Version_Minor = 0; // Versión máxima a la que se le puede aplicar esta actualización
        public int? MainApp_Max_Version_Build = 0; // Versión máxima a la que se le puede aplicar esta actualización
        public int? MainApp_Max_Version_Revision = 0; // Versión máxima a la que se le puede aplicar esta actualización
    }
    /// <summary>
    /// Shares every download field and adds only the Exists flag.
    /// </summary>
    internal class Resp_FileExists_Record : Resp_DownloadFile_Record
    {
        public bool Exists;
    }
    internal class Resp_GetUserData_Normal : RespuestaBase_Normal
    {
        public Dictionary<string, string> RES = new Dictionary<string, string>();
    }
    internal class Resp_GetAllAppModules_Updates_Normal : RespuestaBase_Normal
    {
        /// <summary>
        /// Keyed by a string, one update record per key.
        /// </summary>
        public Dictionary<string, Resp_GetUpdateInfo_Record> RES = new Dictionary<string, Resp_GetUpdateInfo_Record>();
    }
    internal class Resp_GetAllVersions_Updates_Normal : RespuestaBase_Normal
    {
        public List<UpdateAppInfo_Record> RES = new List<UpdateAppInfo_Record>();
    }
    internal class Resp_GetLastVersion_Updates_Normal : RespuestaBase_Normal
    {
        public UpdateAppInfo_Record RES = new UpdateAppInfo_Record();
    }

}
