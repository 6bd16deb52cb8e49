/*
 * Result containers for remote operations. Every result class derives from TSyncCloudResultBase,
 * so each carries an error code, an error message and the raw response text, and then adds fields
 * for its own operation. Every field has an initializer, so collections start empty rather than
 * null, and counters and codes start at -1 until something fills them. The classes at the end
 * describe single rows: saved records, table fields, files and version entries.
 * GetAppTables_FieldClass.GetDBType turns a field's type text into the CSFieldTypeEnum imported
 * statically from ConstantesCS.
 */
using System;
using System.Collections.Generic;
using static ZensaLor.Classes.ConstantesCS;

namespace ZensaLor.Classes
{
    /// <summary>
    /// ErrorCode starts at -1, which differs from CS_ERR_OK (0) in ConstantesCS, so a result that
    /// was never filled in does not compare equal to that success constant.
    /// </summary>
    public class TSyncCloudResultBase
    {
        public int ErrorCode = -1;
        public string ErrorMessage = "";
        public string ResponseRawMessage = "";
    }

    public class Login_Result : TSyncCloudResultBase
    {
        public bool ValidLogin = false;
        public string UserToken = "";
    }

    public class SaveRecords_Result : TSyncCloudResultBase
    {
        /// <summary>
        /// One entry per saved record, starting empty; GlobalResult stays -1 until it is set.
        /// </summary>
        public List<SaveRecords_ResultRecord> Valores = new List<SaveRecords_ResultRecord>();
        public int GlobalResult = -1;
    }

    public class GetRecords_Result : TSyncCloudResultBase
    {
        /// <summary>
        /// Each returned row is one string-to-string dictionary; the list exists from construction,
        /// so callers can iterate it without a null check.
        /// </summary>
        public List<Dictionary<string, string>> Valores = new List<Dictionary<string, string>>();
        /// <summary>
        /// The three counts start at -1 so that an unset count can be told apart from a real count
        /// of zero.
        /// </summary>
        public int CantidadDeRegistrosRetornados = -1;
        public int CantidadDeRegistrosFiltrados = -1;
        public int CantidadDeRegistrosTotales = -1;
        public string LSD = "0";

        public string GlobalErrStackTrace = "";
        public string GlobalErrMessage = "";
    }

    public class GetUserAppConfig_Result : TSyncCloudResultBase
    {
        public Dictionary<string, string> Configuracion = new Dictionary<string, string>();
    }

    public class UploadFile_Result : TSyncCloudResultBase
    {
        public bool Finished = false;
        public string FileID = "";
        public string SHA = "";
        public string ErrorSave = "";
        public string RegFileID = "";
        public string LSD = "";
        public Dictionary<string, string> DatosGuardadosEnTabla = new Dictionary<string, string>();
    }

    public class DownloadFile_Result : TSyncCloudResultBase
    {
        public long Size = 0;
        public string Mime = "";
        public string SHA = "";
        public string Name = "";
    }

    public class GetListOfFiles_Result : TSyncCloudResultBase
    {
        public List<File_Record> ListaFicheros = new List<File_Record>();
    }

    public class DeleteFile_Result : TSyncCloudResultBase
    {
    }

    public class FileExists_Result : TSyncCloudResultBase
    {
        public bool Existe = false;
    }

    public class GetAppTables_Result : TSyncCloudResultBase
    {
        public Dictionary<string, List<GetAppTables_FieldClass>> Tablas = new Dictionary<string, List<GetAppTables_FieldClass>>();
    }

    public class GetAppTableDef_Result : TSyncCloudResultBase
    {
        public List<GetAppTables_FieldClass> Campos = new List<GetAppTables_FieldClass>();
    }

    public class GetAppTablesListOnly_Result : TSyncCloudResultBase
    {
        public List<string> Tablas = new List<string>();
    }

    public class GetUserData_Result : TSyncCloudResultBase
    {
        public Dictionary<string, string> UserData = new Dictionary<string, string>();
    }

    public class GetAllAppModules_Updates_Result : TSyncCloudResultBase
    {
        public Dictionary<string, UpdateAppInfo_Record> Modulos = new Dictionary<string, UpdateAppInfo_Record>();

        public string GlobalErrStackTrace = "";
        public string GlobalErrMessage = "";
    }

    public class GetAllVersions_Updates_Result : TSyncCloudResultBase
    {
        public List<UpdateAppInfo_Record> Versiones = new List<UpdateAppInfo_Record>();

        public string GlobalErrStackTrace = "";
        public string GlobalErrMessage = "";
    }
    
    public class GetLastVersionInfo_Updates_Result : TSyncCloudResultBase
    {
        public UpdateAppInfo_Record VersionInfo = new UpdateAppInfo_Record();

        public string GlobalErrStackTrace = "";
        public string GlobalErrMessage = "";
    }

    public class SaveRecords_ResultRecord
    {
        public string ID_Value = "";
        public string LSD = "0";
        public string Status = "0";
    }

    public class GetAppTables_FieldClass
    {
        public bool Unsigned = false;
        public bool NotNull = false;
        public bool AutoGenPK = false;
        public bool PK = false;

        /// <summary>
        /// Maps the Type text to a CSFieldTypeEnum after lowercasing and trimming it, so " BigInt "
        /// becomes "bigint" and yields BigInt. Any text that matches no case, including Type's
        /// empty default, falls to Varchar, so the initial value of ret is always overwritten. Type
        /// must not be null, because calling ToLower on null throws NullReferenceException.
        /// </summary>
        public CSFieldTypeEnum GetDBType()
        {
            CSFieldTypeEnum ret = CSFieldTypeEnum.Varchar;

            switch (Type.ToLower().Trim())
            {
                case "int":
                case "mediumint":
                    ret = CSFieldTypeEnum.Int;
                    break;

                case "char":
                    ret = CSFieldTypeEnum.Char;
                    break;

                case "bigint":
                case "long":
                    ret = CSFieldTypeEnum.BigInt;
                    break;

                case "date":
                    ret = CSFieldTypeEnum.Date;
                    break;

                case "datetime":
                    ret = CSFieldTypeEnum.DateTime;
                    break;

                // All four fractional spellings, float and double included, map to the single
                // Decimal member.
                case "decimal":
                case "numeric":
                case "float":
                case "double":
                    ret = CSFieldTypeEnum.Decimal;
                    break;

                // "tinyint" is grouped with the boolean spellings, so it maps to Boolean and not
                // to Int.
                case "tinyint":
                case "bool":
                case "boolean":
                    ret = CSFieldTypeEnum.Boolean;
                    break;

                case "blob":
                case "binary":
                case "longblob":
                case "mediumblob":
                    ret = CSFieldTypeEnum.Binary;
                    break;

                case "text":
                case "longtext":
                case "mediumtext":
                case "tinytext":
                    ret = CSFieldTypeEnum.LongText;
                    break;

                // The explicit varchar case shares the default branch, so it gives the same result
                // as any unknown text.
                case "varchar":
                default:
                    ret = CSFieldTypeEnum.Varchar;
                    break;
            }
            
            
            return ret;
        }

        public string Name = "";
        public string Type = "";

        /// <summary>
        /// Length starts at 20 and Precission at -1 when nothing sets them.
        /// </summary>
        public int Length = 20;
        public int Precission = -1;
    }

    public class File_Record
    {
	    public long Size = 0;
	    public string Mime = "";
	    public string SHA = "";
		public string Name = "";
    }

    public class UpdateAppInfo_Record
    {
		public bool IsBetaVersion = false;

		public int Version_Major = 0;
		public int Version_Minor = 0;
		public int Version_Build = 0;
		public int Version_Revision = 0;

		public Version GetVersion()
		{
			Version vs = new Version(Version_Major, Version_Minor, Version_Build, Version_Revision);
			return vs;
		}

		public string ChangeLog = "";
		public string UpdateInfo = "";
		public string Description = "";
		/// <summary>
		/// ReleaseDate holds DateTime.MinValue until it is filled.
		/// </summary>
		public DateTime ReleaseDate = DateTime.MinValue;
    }
}
