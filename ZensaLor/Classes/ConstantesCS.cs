/*
 * Central constants: two separate sets of numeric result codes, plus several enums used as options
 * and type tags. The CS_ERR_ codes use 0 for success and are grouped in numeric ranges, while the
 * RES_ERR_ codes use 1 for success, so the same number can mean different things. For example, 1
 * is success in one set and CS_ERR_LDAP_INVALID_SERVER in the other, and 99 names a different
 * error in each. A value must therefore be compared only against the set that produced it. Several
 * enums use aliases, where more than one name shares a value.
 */
using System;

namespace ZensaLor.Classes
{
    public static class ConstantesCS
    {
        #region Errores

        /// <summary>
        /// Success in this set is 0. The error codes that follow are not contiguous; numbers such
        /// as 40, 45 and 47 have no constant.
        /// </summary>
        public const int CS_ERR_OK = 0;

        public const int CS_ERR_LDAP_INVALID_SERVER = 1;
        public const int CS_ERR_LDAP_OPTIONS = 2;
        public const int CS_ERR_LDAP_SEARCH = 3;
        public const int CS_ERR_LDAP_NOUSER = 4;
        public const int CS_ERR_LDAP_DISABLEDUSER = 5;
        public const int CS_ERR_LDAP_SEARCH_USERDETAILS = 6;
        public const int CS_ERR_LDAP_NO_APPS_SERVICE = 7;
        public const int CS_ERR_HTTPAUTH_DENIED = 10;
        public const int CS_ERR_APP_NOT_VALID = 11;
        public const int CS_ERR_USERDATA_EMPTY = 12;
        public const int CS_ERR_NO_USER_DATA_FROM_DB = 13;
        public const int CS_ERR_NO_USER_APP_PERM = 14;
        public const int CS_ERR_APP_NO_LOGIN = 15;
        public const int CS_ERR_LOGIN_ERROR = 20;
        public const int CS_ERR_NO_APIKEY = 21;
        public const int CS_ERR_APIKEY_INACTIVE = 22;
        public const int CS_ERR_APIKEY_MISSMATCH = 23;
        public const int CS_ERR_APIKEY_USERMISSMATCH = 24;
        public const int CS_ERR_APIKEY_SECRETMISSMATCH = 25;
        public const int CS_ERR_INVALID_TOKEN = 30;
        public const int CS_ERR_SAVE_UNKNOWN = 31;
        public const int CS_ERR_SAVE_NO_WRITE_PERM = 32;
        public const int CS_ERR_SAVE_NO_PHP_SCRIPT = 33;
        public const int CS_ERR_SAVE_INVALID_CONNSTR = 34;
        public const int CS_ERR_SAVE_ITERATE_ERROR = 35;
        public const int CS_ERR_SAVE_UNIQUE_ERROR = 36;
        public const int CS_ERR_SAVE_ITERATE_GENERAL = 37;
        public const int CS_ERR_SAVE_NO_WRITE_PERM_APP = 38;
        public const int CS_ERR_GET_UNKNOWN = 41;
        public const int CS_ERR_GET_NO_READ_PERM = 42;
        public const int CS_ERR_GET_NO_PHP_SCRIPT = 43;
        public const int CS_ERR_GET_INVALID_CONNSTR = 44;
        public const int CS_ERR_GET_FUNC_ERROR = 46;
        public const int CS_ERR_SAVE_NO_READ_PERM_APP = 48;
        public const int CS_ERR_NO_APPREGKEY = 50;
        public const int CS_ERR_APPREGKEY_EMPTY = 51;
        public const int CS_ERR_APPREGKEY_NOTFOUND = 52;
        public const int CS_ERR_APPREGKEY_INVALID = 53;
        public const int CS_ERR_APPREGKEY_DUPLICATE = 54;
        public const int CS_ERR_APPREGKEY_NO_REQUIRED = 55;
        public const int CS_ERR_ALERT_NO_PERM = 60;
        public const int CS_ERR_ALERT_NO_ALERTTYPE = 61;
        public const int CS_ERR_CCN_AUTH_EMPTY = 70;
        public const int CS_ERR_CCN_AUTH_BAD_JSON = 71;
        public const int CS_ERR_CCN_AUTH_NODATA = 72;
        public const int CS_ERR_CCN_NO_CCN = 73;
        public const int CS_ERR_CCN_BAD_IP = 74;
        public const int CS_ERR_CCN_BAD_PASS = 75;
        public const int CS_ERR_CCN_NO_USER_EXISTS = 76;
        public const int CS_ERR_CCN_NO_USERAPP_CONFIG = 77;
        public const int CS_ERR_CCN_NO_DEST_CCN = 78;
        public const int CS_ERR_CCN_EMPTY_URL = 79;
        public const int CS_ERR_CCN_USER_ALREADY_EXISTS = 80;
        public const int CS_ERR_CCN_APP_NO_EXIST = 81;
        public const int CS_ERR_CCN_MUST_RECONFIG = 82;
        public const int CS_ERR_CCN_USER_NO_EXIST_BUT_LDAP = 83;

        /// <summary>
        /// 99 closes the group of codes below 100; the codes from 100 on are grouped by hundreds
        /// and then by tens.
        /// </summary>
        public const int CS_ERR_LDAP_GENERAL = 99;

        
        public const int CS_ERR_SERVER_NO_SERVERFUNCS_ACCESS = 100;

        public const int CS_ERR_ALERT_WA_NODATA = 200;
        public const int CS_ERR_ALERT_WA_DEST_OR_MSG_EMPTY = 201;


        public const int CS_ERR_SERVERF_NO_USER_FOUND = 300;
        public const int CS_ERR_SERVERF_NO_APP_FOUND = 301;

        public const int CS_ERR_SERVERF_CONNDET_EMPTY = 302;
        public const int CS_ERR_SERVERF_CONNDET_BADFIELD = 303;
        public const int CS_ERR_SERVERF_CONNDET_NODETS = 304;
        public const int CS_ERR_SERVERF_CONNDET_NOAREAFOUND = 305;

        public const int CS_ERR_SERVERF_REG_USEREXISTS = 310;
        public const int CS_ERR_SERVERF_REG_USERGENERAL = 311;
        public const int CS_ERR_SERVERF_REG_USEREMPTYFIELDS = 312;
        public const int CS_ERR_SERVERF_REG_USERCUSTOMERNOEXISTS = 313;

        public const int CS_ERR_SERVERF_ORG_INVALID_DATA = 320;
        public const int CS_ERR_SERVERF_ORG_COMP_NO_GR = 321;
        public const int CS_ERR_SERVERF_ORG_DEP_NO_COMP = 322;
        public const int CS_ERR_SERVERF_ORG_AR_NO_DEP = 323;
        public const int CS_ERR_SERVERF_ORG_GENERAL = 324;

        public const int CS_ERR_SERVERF_ASSOC_GENERAL = 325;
        public const int CS_ERR_SERVERF_ASSOC_ALREADY_ASSIGNED = 326;

        #endregion

        #region Enums Internal

        /// <summary>
        /// Numbering starts at 1, so default(CSFieldTypeEnum), value 0, matches no member.
        /// GetAppTables_FieldClass.GetDBType in CS_Results always returns one of the named values.
        /// </summary>
        public enum CSFieldTypeEnum
        {
            BigInt = 1,
            Int = 2,
            Decimal = 3,
            Date = 4,
            DateTime = 5,
            Char = 6,
            Varchar = 7,
            LongText = 8,
            Boolean = 9,
            Binary = 10
        }

        /// <summary>
        /// Insert, Update and Delete take 0, 1 and 2, and every other name is an alias of one of
        /// them, so default(OperacionGuardado) is Insert. Because aliases share a value, ToString
        /// on a value may return any of its names.
        /// </summary>
        public enum OperacionGuardado
        {
            Insert,
            Update,
            Delete,
            Insertar = Insert,
            guardar = Insert,
            Actualizar = Update,
            modificar = Update,
            Eliminar = Delete,
            eliminar = Delete
        }

        /// <summary>
        /// Members without an explicit value are numbered 0 to 6 in order, from Default through
        /// ISO; the three trailing names are aliases of UTF8, Ascii and Unicode.
        /// </summary>
        public enum DataEncodingEnum
        {
            Default,
            UTF8,
            Ascii,
            UTF32,
            Unicode,
            Save,
            ISO,
            ASCII = Ascii,
            UNICODE = Unicode,
            UTF8_SIN_COMPRIMIR = UTF8
        }

        /// <summary>
        /// Each value is a byte count built from powers of 1024: KB_1 is 1024, MB_1 is 1024 × 1024
        /// = 1048576, and MB_10 is 10 × 1048576 = 10485760. Listing the members largest first does
        /// not affect their values.
        /// </summary>
        public enum DefaultMaxPacketSizes
        {
            MB_10 = 10485760,
            MB_5 = 5242880,
            MB_1 = 1048576,
            KB_512 = 524288,
            KB_128 = 131072,
            KB_64 = 65536,
            KB_32 = 32768,
            KB_1 = 1024
        }

        /// <summary>
        /// nada is an alias of Default, value 0, which is also the enum's default value.
        /// </summary>
        public enum ModoNombreFichero
        {
            Default,
            OnlyName,
            RelativePath,
            FullPath,
            nada = Default
        }

        /// <summary>
        /// Values run 0 to 7 in order and are not bit flags. UpdateDownload is 4, while Update |
        /// Download would give 1 | 2 = 3, which is Delete, so combined modes must be tested by
        /// equality and not by bitwise checks.
        /// </summary>
        public enum ModoAccionFicheros
        {
            Default,
            Update,
            Download,
            Delete,
            UpdateDownload,
            UpdateDelete,
            DownloadDelete,
            All,
            nada = Default
        }
        
        #endregion


        #region RESULT_CODES

        /// <summary>
        /// Result codes of the second set. Success is 1 here, not 0, and the numbering has gaps;
        /// for example, nothing lies between 3 and 20.
        /// </summary>
        public const int RES_ERR_OK = 1;
        public const int RES_ERR_ALREADY_EXISTS = 2;
        public const int RES_ERR_SQL_ERR = 3;

        public const int RES_ERR_NO_PARENT_OBJECT_SENDED = 20;
        public const int RES_ERR_NO_PARENT_OBJECT_FOUND = 21;
        public const int RES_ERR_NO_PARENT_OBJECT_READ_ACCESS = 22;
        public const int RES_ERR_NO_PARENT_OBJECT_WRITE_ACCESS = 23;

        public const int RES_ERR_BAD_SAVE_MODE = 24;
        public const int RES_ERR_OBJ_DATA_NOT_ARRAY = 25;
        public const int RES_ERR_BAD_OBJ_TYPE = 26;
        public const int RES_ERR_OBJDATA_NO_FIELDS_MAPPED = 27;
        public const int RES_ERR_TABLE_NO_ESPECIFIED = 28;
        public const int RES_ERR_TABLE_NO_EDXISTS = 29;

        public const int RES_ERR_OBJ_NO_EXISTS = 32;
        public const int RES_ERR_OLD_MOD_DATE = 33;

        public const int RES_ERR_NO_OBJ_READ_ACCESS = 38;
        public const int RES_ERR_NO_OBJ_WRITE_ACCESS = 39;
        public const int RES_ERR_CANT_DELETE = 61;


        public const int RES_ERR_GENERIC = 99;

        #endregion 
    }
}
