/*
 * Wraps a web service client in a component that an application configures through properties and
 * then calls to log in, read and write table records, and upload files. The public methods are
 * overload chains that fill in defaults and pass the call on to private helpers. The static
 * helpers convert JSON and dictionaries, and they build combo-box option lists either from
 * constant values or from rows fetched through GetData. Every request goes through the single _WS
 * client, so the URL, proxy, timeout and credential setters apply to all later calls. The
 * constructor also changes process-wide ServicePointManager settings, and switching AutoSync on
 * starts a background sync process.
 */
using System;
using System.Collections.Generic;
using System.Web.Services;
using System.Windows.Forms;
using System.Diagnostics;
using System.ComponentModel;
using System.Net;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using System.IO;
using System.Security.Cryptography;
using System.Linq;
using Newtonsoft.Json;
using System.Threading;
using ZensaLor.Classes;
using ZensaLor.CSEventArgs;
using ZensaLor.Controls;
using ZensaLor.Options;

namespace SoldeDor {
    [Serializable]
    public partial class TSyncCloud : System.ComponentModel.Component, ICloneable {
        #region STATIC-FUNCTIONS
        /// <summary>
        /// Returns a fixed WSDL endpoint. Nothing here applies it to _WS, so a caller must pass it
        /// to SetUrl or WSUrl.
        /// </summary>
        public static string GetDefaultWSURL() { return "https://ws.sync-host.example/sync_wsDB.php?wsdl"; }

        /// <summary>
        /// Builds the option list for a combobox field, and any other field type gets an empty
        /// list. A Constant source returns the field's own Valores list by reference, so changes to
        /// the result also change the field's options. A table source fetches the rows of TableName
        /// and turns each row into a value/text pair. If that fetch returns a non-OK error code,
        /// the list is empty. Any exception is swallowed and the items gathered so far are
        /// returned.
        /// </summary>
        static public List<OptionValues> GetComboValuesOfField(TSyncCloud WSClient, TSyncCloudField campo) {
            List<OptionValues> toret = new List<OptionValues>();
            if (campo.TipoCampo != TSyncCloudField.SyncCloudFieldType.combobox) { return toret; }
            switch (campo.Opciones.SourceType) {
                case TSyncCloudFieldOptions.SourceTypeEnum.Constant: {
                        toret = campo.Opciones.Valores;
                        break;
                    }
                case TSyncCloudFieldOptions.SourceTypeEnum.FromDorraTroTable: {
                        try {
                            GetRecordsOptions opts = new GetRecordsOptions();
                            // Passes default options and "0" as the last sync ID. The request goes
                            // through WSClient rather than this instance, so that client's URL and
                            // login state apply.
                            GetRecords_Result data = WSClient.GetData(campo.Opciones.TableName, "0", opts);
                            if (data.ErrorCode == ConstantesCS.CS_ERR_OK) {
                                string LabelExpr = campo.Opciones.TextFieldExpression;
                                foreach (Dictionary<string, string> d in data.Valores) {
                                    // A row without the key field is still added, with an empty
                                    // value, rather than skipped.
                                    string valor = d.ContainsKey(campo.Opciones.KeyFieldName) ? d[campo.Opciones.KeyFieldName] : "";
                                    //Evaluar la etiqueta.
                                    string etiqueta = LabelExpr;
                                    // A label works in one of two modes. If it has $F(...)F$
                                    // placeholders, each is replaced by that field of the row.
                                    // Otherwise the whole expression is taken as a field name, and
                                    // if the row lacks that field the expression text itself
                                    // becomes the label. For example, "$F(code)F$ - $F(desc)F$"
                                    // with code=7 and desc=Red gives "7 - Red".
                                    if (etiqueta.Contains("$F(")) {
                                        // The loop runs only while both markers remain. An opening
                                        // "$F(" with no closing ")F$" ends the loop and stays in
                                        // the label as literal text.
                                        while (etiqueta.Contains("$F(") && etiqueta.Contains(")F$")) {
                                            int p1 = etiqueta.IndexOf("$F(");
                                            int p2 = etiqueta.IndexOf(")F$");
                                            // In the normal case the first opening marker comes
                                            // before the first closing one, so the text between
                                            // them is the field name.
                                            if (p1 <= p2) {
                                                string tempcampo = etiqueta.Substring(p1 + "$F(".Length);
                                                int p3 = tempcampo.IndexOf(")F$");
                                                // p3 is measured in the text after the opening
                                                // marker, so it is the length of the field name. For
                                                // "$F(code)F$ x", tempcampo is "code".
                                                tempcampo = tempcampo.Substring(0, p3);
                                                string fieldvalue = "";
                                                if (d.ContainsKey(tempcampo)) { fieldvalue = d[tempcampo]; }
                                                // Replace removes every copy of this placeholder at
                                                // once, and an unknown field becomes an empty
                                                // string. Each pass therefore shortens the text,
                                                // which guarantees the loop ends.
                                                etiqueta = etiqueta.Replace("$F(" + tempcampo + ")F$", fieldvalue);
                                            } else {
                                                // A stray closing marker before the first opening
                                                // one is cut out so the next pass can match. For
                                                // example, "a)F$ $F(x)F$" becomes "a $F(x)F$".
                                                etiqueta = etiqueta.Substring(0, p2) + etiqueta.Substring(p2 + ")F$".Length);
                                            }
                                        }
                                    } else if (d.ContainsKey(etiqueta)) {
                                        etiqueta = d[etiqueta];
                                    }
                                    OptionValues item = new OptionValues();
                                    item.Valor = valor;
                                    item.Texto = etiqueta;
                                    toret.Add(item);
                                }
                            }
                        } catch { }
                        break;
                    }
            }
            return toret;
        }

        /// <summary>
        /// Uses Newtonsoft's default settings. Malformed JSON throws from the deserializer instead
        /// of returning a default value.
        /// </summary>
        public static T ParseJSONString<T>(string json) {
            return JsonConvert.DeserializeObject<T>(json);
        }

        /// <summary>
        /// Non-generic form for types known only at run time. The caller must cast the returned
        /// object to the requested type.
        /// </summary>
        public static object ParseJSONString(string json, Type t) {
            return JsonConvert.DeserializeObject(json, t);
        }

        /// <summary>
        /// Serializes with Newtonsoft defaults, so property names stay as declared and no
        /// indentation is added.
        /// </summary>
        public static string GetJSONString(object objeto) {
            return JsonConvert.SerializeObject(objeto);
        }

        /// <summary>
        /// Thin wrapper. The cipher and the expected key and IV formats are those of
        /// Internals.Utils.EncryptString.
        /// </summary>
        public static string EncriptarTexto(string plainText, string key, string iv) {
            return Internals.Utils.EncryptString(plainText, key, iv);
        }

        /// <summary>
        /// Thin wrapper over Internals.Utils.DecryptString, the counterpart of EncriptarTexto.
        /// </summary>
        public static string DesencriptarTexto(string encriptedtext, string key, string iv) {
            return Internals.Utils.DecryptString(encriptedtext, key, iv);
        }

        /// <summary>
        /// Copies each pair into a new dictionary. The values are still strings but are typed as
        /// object, as the upload overloads need.
        /// </summary>
        public static Dictionary<string, object> GetObjectDicFromStringDictionary(Dictionary<string, string> original) {
            Dictionary<string, object> toret = new Dictionary<string, object>();
            foreach (KeyValuePair<string, string> kv in original) {
                toret.Add(kv.Key, kv.Value);
            }
            return toret;
        }

        /// <summary>
        /// Each value is turned into a string with ToString. A null value throws
        /// NullReferenceException and aborts the whole conversion.
        /// </summary>
        public static Dictionary<string, string> GetStringDicFromObjectDictionary(Dictionary<string, object> original) {
            Dictionary<string, string> toret = new Dictionary<string, string>();
            foreach (KeyValuePair<string, object> kv in original) {
                toret.Add(kv.Key, kv.Value.ToString());
            }
            return toret;
        }
        #endregion

        #region ------------------------constructor-destructor------------------------
        /// <summary>
        /// ServicePointManager settings are static, so they affect every HTTP request in the
        /// process, not just this component. With Expect100Continue off, POST bodies are sent
        /// without waiting for a 100-Continue reply. Every certificate check now goes through
        /// _ValidateCSCertificate. The client created here replaces the one from the field
        /// initializer.
        /// </summary>
        public TSyncCloud() {
            ServicePointManager.Expect100Continue = false;
            ServicePointManager.ServerCertificateValidationCallback = _ValidateCSCertificate;
            _WS = new SoldeDor.CS_WS.DorraTroWebService();
        }
        #endregion

        #region ------------------------Events------------------------
        /// <summary>
        /// Each event starts with an empty handler, so raising it needs no null check even when
        /// nobody has subscribed.
        /// </summary>
        public event DorraTroErrorHandler OnRequestError = (sender, e) => { };
        public event DorraTroLogHandler OnCSLog = (sender, e) => { };
        public event DorraTroFileTransferHandler OnCSFileUploadStart = (sender, e) => { };
        public event DorraTroFileTransferHandler OnCSFileUploadProgress = (sender, e) => { };
        public event DorraTroFileTransferHandler OnCSFileUploadFinish = (sender, e) => { };
        public event DorraTroFileTransferHandler OnCSFileDownloadStart = (sender, e) => { };
        public event DorraTroFileTransferHandler OnCSFileDownloadProgress = (sender, e) => { };
        public event DorraTroFileTransferHandler OnCSFileDownloadFinish = (sender, e) => { };
        #endregion

        #region ------------------------Properties------------------------
        private string _AppName = "";
        public string AppName {
            get { return _AppName; }
            set { _AppName = value; }
        }

        private string _AppVersion = "";
        public string AppVersion {
            get { return _AppVersion; }
            set { _AppVersion = value; }
        }

        private string _AppRegistryKey = "";
        public string AppRegistryKey {
            get { return _AppRegistryKey; }
            set { _AppRegistryKey = value; }
        }

        private string _DeviceID = "";
        public string DeviceID {
            get { return _DeviceID; }
            set { _DeviceID = value; }
        }

        private bool _NeedsLogin = true;
        public bool NeedsLogin {
            get { return _NeedsLogin; }
            set { _NeedsLogin = value; }
        }

        private bool _NeedsAppKey = true;
        public bool NeedsAppKey {
            get { return _NeedsAppKey; }
            set { _NeedsAppKey = value; }
        }

        private string _UserName = "";
        public string UserName {
            get { return _UserName; }
            set { _UserName = value; }
        }

        private string _UserPass = "";
        /// <summary>
        /// PasswordPropertyText only makes the designer's property grid mask the value. The string
        /// itself is stored as given.
        /// </summary>
        [PasswordPropertyText(true)]
        public string UserPass {
            get { return _UserPass; }
            set { _UserPass = value; }
        }

        private string _ApiKey = "";
        public string ApiKey {
            get { return _ApiKey; }
            set { _ApiKey = value; }
        }

        private string _ApiSecret = "";
        [PasswordPropertyText(true)]
        public string ApiSecret {
            get { return _ApiSecret; }
            set { _ApiSecret = value; }
        }

        private string _AppEncryptKey = "";
        [PasswordPropertyText(true)]
        public string AppEncryptKey {
            get { return _AppEncryptKey; }
            set { _AppEncryptKey = value; }
        }

        private string _AppEncryptIV = "";
        [PasswordPropertyText(true)]
        public string AppEncryptIV {
            get { return _AppEncryptIV; }
            set { _AppEncryptIV = value; }
        }

        private bool _MustEncryptData = true;
        public bool MustEncryptData {
            get { return _MustEncryptData; }
            set { _MustEncryptData = value; }
        }

        /// <summary>
        /// The transfer packet size starts at the 512 KB preset.
        /// </summary>
        private long _MaxFileTransferPacket = (long)ConstantesCS.DefaultMaxPacketSizes.KB_512;
        public long MaxFileTransferPacket {
            get { return _MaxFileTransferPacket; } set {
                // Values at or below zero, or above the 10 MB preset, are ignored without an error
                // and the previous size stays. For example, setting 0 leaves 512 KB in place.
                if (value > 0 && value <= (long)ConstantesCS.DefaultMaxPacketSizes.MB_10) {
                    _MaxFileTransferPacket = value;
                }
            }
        }

        private string _DefaultFileConfigID = "";
        public string DefaultFileConfigID {
            get { return _DefaultFileConfigID; }
            set { _DefaultFileConfigID = value; }
        }

        private bool _SetDownloadOkInDownloads = true;
        public bool SetDownloadOkInDownloads {
            get { return _SetDownloadOkInDownloads; }
            set { _SetDownloadOkInDownloads = value; }
        }

        /// <summary>
        /// Reads and writes the URL of the shared client directly, with no validation. The change
        /// applies to the next request.
        /// </summary>
        public string WSUrl {
            get { return _WS.Url; } set {
                _WS.Url = value;
            }
        }

        /// <summary>
        /// Reads default to uncompressed UTF-8.
        /// </summary>
        private ConstantesCS.DataEncodingEnum _GetDataEncoding = ConstantesCS.DataEncodingEnum.UTF8_SIN_COMPRIMIR;
        public ConstantesCS.DataEncodingEnum GetDataEncoding {
            get { return _GetDataEncoding; }
            set { _GetDataEncoding = value; }
        }

        private ConstantesCS.DataEncodingEnum _SaveDataEncoding;
        public ConstantesCS.DataEncodingEnum SaveDataEncoding {
            get { return _SaveDataEncoding; }
            set { _SaveDataEncoding = value; }
        }

        private bool _DataToSaveIsInBase64Format = false;
        public bool DataToSaveIsInBase64Format {
            get { return _DataToSaveIsInBase64Format; }
            set { _DataToSaveIsInBase64Format = value; }
        }

        /// <summary>
        /// The background thread and timers used by the sync process. Of these, the AutoSync setter
        /// checks only the thread.
        /// </summary>
        private System.Threading.Thread _SubProcesoSincronizar;
        private System.Threading.Timer _TimerSincronizar;
        private System.Threading.Timer _TimerStartSincro;

        private bool _AutoSync = false;

        /// <summary>
        /// Only a change from false to true does anything. It starts the sync process unless a
        /// thread already exists and reports Running. Setting the property to false just clears the
        /// flag; this setter neither stops the thread nor disposes the timers.
        /// </summary>
        public bool AutoSync {
            get { return _AutoSync; }
            set {
                bool anterior = _AutoSync;
                _AutoSync = value;
                if (_AutoSync != anterior) {
                    if (_AutoSync) {
                        if (_SubProcesoSincronizar == null || _SubProcesoSincronizar.ThreadState != System.Threading.ThreadState.Running) {
                            StartSyncSubProcess();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Any integer is accepted here without a range check.
        /// </summary>
        private int _AutoSyncSeconds = 60;
        public int AutoSyncSeconds {
            get { return _AutoSyncSeconds; } set { _AutoSyncSeconds = value; }
        }

        private bool _ThrowExceptions = false;
        public bool ThrowExceptions {
            get { return _ThrowExceptions; }
            set { _ThrowExceptions = value; }
        }

        private bool _GetErrorMessagesFromService = true;
        public bool GetErrorMessagesFromService {
            get { return _GetErrorMessagesFromService; } set { _GetErrorMessagesFromService = value; }
        }

        public bool ConvertStringByEncodingInSave { get; set; }
        public bool ConvertStringByEncodingInGet { get; set; }

        #endregion

        #region ------------------------Methods-----------------------------
        /// <summary>
        /// The one client behind every request. Each Set method below changes it and applies from
        /// the next call on.
        /// </summary>
        CS_WS.DorraTroWebService _WS = new SoldeDor.CS_WS.DorraTroWebService();
        private String _Token = "";

        public void SetUrl(string url) {
            WSUrl = url;
        }

        /// <summary>
        /// Replaces any earlier proxy with a new WebProxy for this host and port.
        /// </summary>
        public void SetProxy(string host, int port) {
            _WS.Proxy = new WebProxy(host, port);
        }

        public void SetProxy(IWebProxy proxy) {
            _WS.Proxy = proxy;
        }

        public void SetTimeOut(int Milliseconds) {
            _WS.Timeout = Milliseconds;
        }

        public void SetCredentials(ICredentials credentials) {
            _WS.Credentials = credentials;
        }

        public void SetDecompresion(bool decompresion) {
            _WS.EnableDecompression = decompresion;
        }

        public void SetPreAuthenticate(bool preauthenticate) {
            _WS.PreAuthenticate = preauthenticate;
        }

        public void SetSite(ISite site) {
            _WS.Site = site;
        }
        public void SetSoapVersion(System.Web.Services.Protocols.SoapProtocolVersion soapversion) {
            _WS.SoapVersion = soapversion;
        }
        public void SetUnsafeAuth(bool UnsafeAuth) {
            _WS.UnsafeAuthenticatedConnectionSharing = UnsafeAuth;
        }
        public void SetUserAgent(string useragent) {
            _WS.UserAgent = useragent;
        }
        /// <summary>
        /// The enum value goes through an int cast and then the MaxFileTransferPacket setter, so
        /// the same 10 MB upper limit applies.
        /// </summary>
        public void SetMaxPacketSize(ConstantesCS.DefaultMaxPacketSizes size) {
            this.MaxFileTransferPacket = (int)size;
        }

        public string GetWSVersion() {
            return _GetWSVersion();
        }

        public void Test() {
            _Test();
        }
        /// <summary>
        /// Login into the app and sets the token if login is correct
        /// </summary>
        public bool Login() {
            return _LoginUserAndSetToken();
        }

        /// <summary>
        /// Same login as Login, but returns the full result object instead of a bool, so callers
        /// can read error details.
        /// </summary>
        public Login_Result LoginComplete() {
            return _LoginUserAndSetTokenComplete();
        }

        /// <summary>
        /// This overload uses a fresh GetRecordsOptions, that is, the default options.
        /// </summary>
        public GetRecords_Result GetData(string tablename, string LastSyncTableID) { return GetData(tablename, LastSyncTableID, new GetRecordsOptions()); }
        public GetRecords_Result GetData(string tablename, string LastSyncTableID, GetRecordsOptions opts) {
            return _GetData(tablename, LastSyncTableID, opts);
        }

        /// <summary>
        /// InsertData and SaveData both reach _SaveData with the guardar operation. They differ
        /// only in defaults, and ModifyIfExists is false unless given.
        /// </summary>
        public SaveRecords_Result InsertData(string tablename, List<Dictionary<string, string>> datos) { return InsertData(tablename, datos, false); }
        public SaveRecords_Result InsertData(string tablename, List<Dictionary<string, string>> datos, bool ModifyIfExists) {
            return SaveData(tablename, datos, ModifyIfExists, ConstantesCS.OperacionGuardado.guardar);
        }

        public SaveRecords_Result InsertData(string tablename, Dictionary<string, string> datos) { return InsertData(tablename, datos, false); }
        public SaveRecords_Result InsertData(string tablename, Dictionary<string, string> datos, bool ModifyIfExists) {
            // The single record is wrapped in a one-element list so it takes the same batch path.
            return InsertData(tablename, new List<Dictionary<string, string>>() { datos }, ModifyIfExists);
        }

        /// <summary>
        /// UpdateData always passes ModifyIfExists as false, with the modificar operation.
        /// </summary>
        public SaveRecords_Result UpdateData(string tablename, List<Dictionary<string, string>> datos) { return SaveData(tablename, datos, false, ConstantesCS.OperacionGuardado.modificar); }
        public SaveRecords_Result UpdateData(string tablename, Dictionary<string, string> datos) { return UpdateData(tablename, new List<Dictionary<string, string>>() { datos }); }

        /// <summary>
        /// DeleteData uses the eliminar operation. The dictionaries are sent as given, so they must
        /// hold whatever fields the service uses to identify the rows.
        /// </summary>
        public SaveRecords_Result DeleteData(string tablename, List<Dictionary<string, string>> datos) { return SaveData(tablename, datos, false, ConstantesCS.OperacionGuardado.eliminar); }
        public SaveRecords_Result DeleteData(string tablename, Dictionary<string, string> datos) { return DeleteData(tablename, new List<Dictionary<string, string>>() { datos }); }

        public SaveRecords_Result SaveData(string tablename, List<Dictionary<string, string>> datos) { return SaveData(tablename, datos, false); }
        public SaveRecords_Result SaveData(string tablename, Dictionary<string, string> datos) { return SaveData(tablename, datos, false); }

        public SaveRecords_Result SaveData(string tablename, List<Dictionary<string, string>> datos, bool ModifyIfExists) { return SaveData(tablename, datos, ModifyIfExists, ConstantesCS.OperacionGuardado.guardar); }
        public SaveRecords_Result SaveData(string tablename, Dictionary<string, string> datos, bool ModifyIfExists) { return SaveData(tablename, datos, ModifyIfExists, ConstantesCS.OperacionGuardado.guardar); }

        /// <summary>
        /// Every insert, update, delete and save overload ends here.
        /// </summary>
        public SaveRecords_Result SaveData(string tablename, List<Dictionary<string, string>> datos, bool ModifyIfExists, ConstantesCS.OperacionGuardado operacion) {
            return _SaveData(tablename, datos, ModifyIfExists, operacion);
        }
        public SaveRecords_Result SaveData(string tablename, Dictionary<string, string> datos, bool ModifyIfExists, ConstantesCS.OperacionGuardado operacion) {
            return SaveData(tablename, new List<Dictionary<string, string>>() { datos }, ModifyIfExists, operacion);
        }
        #endregion
        /// <summary>
        /// The string-path overloads build a FileInfo from the path. FileConfigID defaults to
        /// DefaultFileConfigID, and the upload name defaults to the file's own Name.
        /// </summary>
        public UploadFile_Result UploadFile(string fichero, Dictionary<string, object> datos) { return UploadFile(fichero, DefaultFileConfigID, datos); }
        /// <summary>
        /// Each Dictionary&lt;string,string&gt; overload converts its data to an object dictionary
        /// and then calls its twin, so both paths behave the same.
        /// </summary>
        public UploadFile_Result UploadFile(string fichero, Dictionary<string, string> datos) { return UploadFile(fichero, GetObjectDictionaryFromStringDictionary(datos)); }
        public UploadFile_Result UploadFile(string fichero, string FileConfigID, Dictionary<string, object> datos) {
            FileInfo f = new FileInfo(fichero);
            return UploadFile(f, FileConfigID, f.Name, datos);
        }
        public UploadFile_Result UploadFile(string fichero, string FileConfigID, Dictionary<string, string> datos) { return UploadFile(fichero, FileConfigID, GetObjectDictionaryFromStringDictionary(datos)); }
        public UploadFile_Result UploadFile(string fichero, string FileConfigID, string filename, Dictionary<string, object> datos) { return UploadFile(new FileInfo(fichero), FileConfigID, filename, datos); }
        public UploadFile_Result UploadFile(string fichero, string FileConfigID, string filename, Dictionary<string, string> datos) { return UploadFile(fichero, FileConfigID, filename, GetObjectDictionaryFromStringDictionary(datos)); }

        public UploadFile_Result UploadFile(FileInfo fichero, Dictionary<string, object> datos) { return UploadFile(fichero, DefaultFileConfigID, datos); }
        public UploadFile_Result UploadFile(FileInfo fichero, Dictionary<string, string> datos) { return UploadFile(fichero, GetObjectDictionaryFromStringDictionary(datos)); }
        public UploadFile_Result UploadFile(FileInfo fichero, string FileConfigID, Dictionary<string, object> datos) { return UploadFile(fichero, FileConfigID, fichero.Name, datos); }
        public UploadFile_Result UploadFile(FileInfo fichero, string FileConfigID, Dictionary<string, string> datos) { return UploadFile(fichero, FileConfigID, GetObjectDictionaryFromStringDictionary(datos)); }
        /// <summary>
        /// Defaults are filled in step by step down the chain: docmanager_compatible false, tabla
        /// "", modo nada, campo_tabla "", mime field "", accion nada, actions field "",
        /// tableversion "".
        /// </summary>
        public UploadFile_Result UploadFile(FileInfo fichero, string FileConfigID, string filename, Dictionary<string, object> datos) { return UploadFile(fichero, FileConfigID, filename, datos, false, ""); }
        public UploadFile_Result UploadFile(FileInfo fichero, string FileConfigID, string filename, Dictionary<string, string> datos) { return UploadFile(fichero, FileConfigID, filename, GetObjectDictionaryFromStringDictionary(datos)); }
        public UploadFile_Result UploadFile(FileInfo fichero, string FileConfigID, string filename, Dictionary<string, object> datos, bool docmanager_compatible, string tabla) { return UploadFile(fichero, FileConfigID, filename, datos, docmanager_compatible, tabla, ConstantesCS.ModoNombreFichero.nada); }
        public UploadFile_Result UploadFile(FileInfo fichero, string FileConfigID, string filename, Dictionary<string, string> datos, bool docmanager_compatible, string tabla) { return UploadFile(fichero, FileConfigID, filename, GetObjectDictionaryFromStringDictionary(datos), docmanager_compatible, tabla); }
        public UploadFile_Result UploadFile(FileInfo fichero, string FileConfigID, string filename, Dictionary<string, object> datos, bool docmanager_compatible, string tabla, ConstantesCS.ModoNombreFichero modo) { return UploadFile(fichero, FileConfigID, filename, datos, docmanager_compatible, tabla, "", modo); }
        public UploadFile_Result UploadFile(FileInfo fichero, string FileConfigID, string filename, Dictionary<string, string> datos, bool docmanager_compatible, string tabla, ConstantesCS.ModoNombreFichero modo) { return UploadFile(fichero, FileConfigID, filename, GetObjectDictionaryFromStringDictionary(datos), docmanager_compatible, tabla, modo); }
        public UploadFile_Result UploadFile(FileInfo fichero, string FileConfigID, string filename, Dictionary<string, object> datos, bool docmanager_compatible, string tabla, string campo_tabla, ConstantesCS.ModoNombreFichero modo) { return UploadFile(fichero, FileConfigID, filename, datos, docmanager_compatible, tabla, campo_tabla, modo, "", ConstantesCS.ModoAccionFicheros.nada, "", ""); }
        public UploadFile_Result UploadFile(FileInfo fichero, string FileConfigID, string filename, Dictionary<string, string> datos, bool docmanager_compatible, string tabla, string campo_tabla, ConstantesCS.ModoNombreFichero modo) { return UploadFile(fichero, FileConfigID, filename, GetObjectDictionaryFromStringDictionary(datos), docmanager_compatible, tabla, campo_tabla, modo); }
        /// <summary>
        /// The full FileInfo overload opens the file read-only and uploads it through the Stream
        /// overload. If the server then returns a SHA, it compares that value with a SHA-1 of the
        /// local file.
        /// </summary>
        public UploadFile_Result UploadFile(FileInfo fichero, string FileConfigID, string filename, Dictionary<string, object> datos, bool docmanager_compatible, string tabla, string campo_tabla, ConstantesCS.ModoNombreFichero modo, string mimeFieldName, ConstantesCS.ModoAccionFicheros accion, string actionsfieldname, string tableversion) {
            UploadFile_Result resultado = new UploadFile_Result();
            // For a missing file nothing is sent, and only the error message is set. ErrorCode
            // stays whatever a new UploadFile_Result holds.
            if (fichero.Exists) {
                FileStream f = new FileStream(fichero.FullName, FileMode.Open, FileAccess.Read);
                // This call sits outside the try block, so exceptions from the upload itself reach
                // the caller. Only the hash check is guarded.
                resultado = UploadFile(f, FileConfigID, filename, datos, docmanager_compatible, tabla, campo_tabla, modo, mimeFieldName, accion, actionsfieldname, tableversion);
                try {
                    // An empty or null SHA skips verification, and the result stands as the server
                    // returned it.
                    if (!string.IsNullOrEmpty(resultado.SHA)) {
                        using (FileStream fs = fichero.OpenRead()) {
                            using (SHA1Managed sha1 = new SHA1Managed()) {
                                // The hash is written as lowercase hex with the dashes removed, so
                                // bytes 0A-FF become "0aff". The server's value is lowercased too,
                                // which makes the comparison case-insensitive.
                                var hash = BitConverter.ToString(sha1.ComputeHash(fs)).Replace("-", string.Empty).ToLower();
                                // A mismatch sets ErrorCode to -1 even when the server reported
                                // success.
                                if (resultado.SHA.ToLower().CompareTo(hash) != 0) {
                                    resultado.ErrorCode = -1;
                                    resultado.ErrorMessage = "La suma SHA del fichero no coincide con la que ha devuelto el servidor";
                                }
                            }
                            fs.Close();
                        }
                    }
                } catch (WSOperationException x) {
                    resultado.ErrorCode = -1;
                    resultado.ErrorMessage = "Error: " + x.Message;
                    _CheckAndLaunchGeneralException(x);
                } catch (Exception x) {
                    resultado.ErrorCode = -1;
                    resultado.ErrorMessage = "Error general: " + x.Message;
                    _LaunchLogEvent("UploadFile: Error General: " + x.Message, CSLogLevel.LogError);
                    _LaunchRequestErrorEvent(x);
                }
            } else {
                // Only a log event is raised for a missing file, not a request error event, and
                // nothing is thrown.
                resultado.ErrorMessage = "El fichero especificado no existe";
                _LaunchLogEvent("UploadFile: Error: El fichero especificado no existe.", CSLogLevel.LogError);
            }
            return resultado;
        }
        public UploadFile_Result UploadFile(FileInfo fichero, string FileConfigID, string filename, Dictionary<string, string> datos, bool docmanager_compatible, string tabla, string campo_tabla, ConstantesCS.ModoNombreFichero modo, string mimeFieldName, ConstantesCS.ModoAccionFicheros accion, string actionsfieldname, string tableversion) {
            return UploadFile(fichero, FileConfigID, filename, GetObjectDictionaryFromStringDictionary(datos), docmanager_compatible, tabla, campo_tabla, modo, mimeFieldName, accion, actionsfieldname, tableversion);
        }

        //UploadStream
        public UploadFile_Result UploadFile(Stream stfichero, string FileConfigID, string filename, Dictionary<string, object> datos) { return UploadFile(stfichero, FileConfigID, filename, datos, false, ""); }
        public UploadFile_Result UploadFile(Stream stfichero, string FileConfigID, string filename, Dictionary<string, string> datos) { return UploadFile(stfichero, FileConfigID, filename, GetObjectDictionaryFromStringDictionary(datos)); }
        public UploadFile_Result UploadFile(Stream stfichero, string FileConfigID, string filename, Dictionary<string, object> datos, bool docmanager_compatible, string tabla) { return UploadFile(stfichero, FileConfigID, filename, datos, docmanager_compatible, tabla, ConstantesCS.ModoNombreFichero.nada); }
        public UploadFile_Result UploadFile(Stream stfichero, string FileConfigID, string filename, Dictionary<string, string> datos, bool docmanager_compatible, string tabla) { return UploadFile(stfichero, FileConfigID, filename, GetObjectDictionaryFromStringDictionary(datos), docmanager_compatible, tabla); }
        public UploadFile_Result UploadFile(Stream stfichero, string FileConfigID, string filename, Dictionary<string, object> datos, bool docmanager_compatible, string tabla, ConstantesCS.ModoNombreFichero modo) { return UploadFile(stfichero, FileConfigID, filename, datos, docmanager_compatible, tabla, "", modo); }
        public UploadFile_Result UploadFile(Stream stfichero, string FileConfigID, string filename, Dictionary<string, string> datos, bool docmanager_compatible, string tabla, ConstantesCS.ModoNombreFichero modo) { return UploadFile(stfichero, FileConfigID, filename, GetObjectDictionaryFromStringDictionary(datos), docmanager_compatible, tabla, modo); }
        public UploadFile_Result UploadFile(Stream stfichero, string FileConfigID, string filename, Dictionary<string, object> datos, bool docmanager_compatible, string tabla, string campo_tabla, ConstantesCS.ModoNombreFichero modo) { return UploadFile(stfichero, FileConfigID, filename, datos, docmanager_compatible, tabla, campo_tabla, modo, "", ConstantesCS.ModoAccionFicheros.nada, "", ""); }
        public UploadFile_Result UploadFile(Stream stfichero, string FileConfigID, string filename, Dictionary<string, string> datos, bool docmanager_compatible, string tabla, string campo_tabla, ConstantesCS.ModoNombreFichero modo) { return UploadFile(stfichero, FileConfigID, filename, GetObjectDictionaryFromStringDictionary(datos), docmanager_compatible, tabla, campo_tabla, modo); }
        /// <summary>
        /// The last Stream overload adds MaxFileTransferPacket as the packet size, so changing that
        /// property affects later uploads made through these overloads.
        /// </summary>
        public UploadFile_Result UploadFile(Stream stfichero, string FileConfigID, string filename, Dictionary<string, object> datos, bool docmanager_compatible, string tabla, string campo_tabla, ConstantesCS.ModoNombreFichero modo, string mimeFieldName, ConstantesCS.ModoAccionFicheros accion, string actionsfieldname, string tableversion) { return UploadFile(stfichero, FileConfigID, filename, datos, docmanager_compatible, tabla, campo_tabla, modo, mimeFieldName, accion, actionsfieldname, tableversion, MaxFileTransferPacket); }
    }
}
