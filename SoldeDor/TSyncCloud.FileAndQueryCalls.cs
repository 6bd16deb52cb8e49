/*
 * Wraps the remote service's file and query operations: deleting, checking, uploading, downloading
 * and listing files, reading access-control fields and connection details, and fetching the
 * service version, error texts, user-app configuration and app tables. Most calls follow one path.
 * They log in when NeedsLogin is set, serialize an auth block and the caller's data to JSON and,
 * when MustEncryptData is set, encrypt them with a fresh per-call key and IV. That pair is itself
 * encrypted with the app key and sent as encstring. The reply is decrypted with the same per-call
 * pair, parsed into a typed response, and its ERR is compared with ConstantesCS.CS_ERR_OK. File
 * transfers loop over numbered parts that share one key pair and one auth block while raising
 * start, progress and finish events, and every method returning a *_Result object passes it
 * through _LoadErrorMessage before returning it.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using ZensaLor;
using ZensaLor.Classes;
using ZensaLor.Options;
using CSEventArgs = ZensaLor.CSEventArgs;

using SoldeDor.CS_WS;
using SoldeDor.Internals;
using SoldeDor.Responses;

namespace SoldeDor
{
    /// <summary>
    /// Gestor de acceso a Cloud
    /// </summary>
    public partial class TSyncCloud : System.ComponentModel.Component, ICloneable
    {
        /// <summary>
        /// Elimina un archivo del espacio de la app
        /// </summary>
        /// <param name="FileConfigID">Identificador de la configuración de tipo de archivos</param>
        /// <param name="filename">Nombre del archivo a eliminar</param>
        /// <param name="datos">Datos del archivo</param>
        /// <returns>El resultado de la eliminación del archivo</returns>
        private ZensaLor.Classes.DeleteFile_Result _DeleteFile(
            string FileConfigID
            , string filename
            , Dictionary<string, object> datos
        )
        {
            // Debug-level entry marker; the per-field trace further down is logged at the Extend
            // level instead.
            _LaunchLogEvent("DeleteFile", CSEventArgs.CSLogLevel.Debug);
            ZensaLor.Classes.DeleteFile_Result resultado = new ZensaLor.Classes.DeleteFile_Result();

            // A null or empty FileConfigID falls back to DefaultFileConfigID, so both the log
            // entries and the service call below receive the substituted value.
            if(string.IsNullOrEmpty(FileConfigID)){
                FileConfigID = DefaultFileConfigID;
            }

            // authdata and encstring start empty and keep that value when their branch below is
            // skipped, and the empty strings are still sent to the service.
            string authdata = "";
            string encstring = "";
            
            string sdata = "";
            string sfunctionoptions = "";

            // _Token is a shared field of the component; clearing it here means the auth block
            // built below carries only what _LoginUserAndSetToken leaves in it for this call.
            _Token = "";
            //Detalles de la encriptación, si la hubiese
            Internals.EncDetails _encdetails = new Internals.EncDetails();

            if (this.NeedsLogin)
            {
                // This failure path runs before the try block. If _CheckAndLaunchGeneralException
                // throws, the exception reaches the caller directly instead of becoming an
                // ErrorCode. If it returns, the auth block is still built with whatever _Token
                // holds.
                if (!_LoginUserAndSetToken())
                {
                    _CheckAndLaunchGeneralException(new Exception("Error al autenticar"));
                }
                // NullValueHandling.Ignore drops every null property, so the auth JSON holds only
                // the credentials that have values, for example no apisecret entry when ApiSecret
                // is null.
                authdata = JsonConvert.SerializeObject(new Internals.AuthClass()
                {
                    appkey = this.AppRegistryKey,
                    imei = this.DeviceID,
                    apikey = this.ApiKey,
                    apisecret = this.ApiSecret,
                    token = _Token,
                    user = UserName
                }, new JsonSerializerSettings
                {
                    NullValueHandling = NullValueHandling.Ignore
                });
            }

            // The caller's dictionary is sent as JSON with its null values left out; a null datos
            // serializes to the JSON text null rather than throwing.
            sdata = JsonConvert.SerializeObject(datos, new JsonSerializerSettings
            {
                NullValueHandling = NullValueHandling.Ignore
            });
            // Requests ReturnModeEnum.All in JSON format; the same options string is built this
            // way in the other calls here, except _GetAppTables, which sends an empty string.
            sfunctionoptions = JsonConvert.SerializeObject(new ZensaLor.Options.FunctionOptions(ZensaLor.Options.FunctionOptions.ReturnModeEnum.All, ZensaLor.Options.FunctionOptions.ReturnFormatEnum.JSON).GetStringOptions());

            // Two layers of encryption: the request fields use a key and IV created for this call
            // only, and that pair travels in encstring, encrypted with AppEncryptKey and
            // AppEncryptIV. The reply is decrypted with the per-call pair, so _encdetails has to
            // be kept until the response is read.
            if (MustEncryptData)
            {
                //Crear clave y llave para la encriptación
                _encdetails.key = Internals.Utils.GenerateRandomString(16);
                // Both values come from GenerateRandomString(16), so every call gets a new pair,
                // and the reply is decrypted with this pair, never with one from another call.
                _encdetails.iv = Internals.Utils.GenerateRandomString(16);

                //Serializar encripción
                string senc = JsonConvert.SerializeObject(_encdetails);

                //Encriptar campos si es necesario
                authdata = Internals.Utils.EncryptString(authdata, _encdetails.key, _encdetails.iv);
                // Only authdata and sdata go through the per-call key; FileConfigID, filename and
                // sfunctionoptions are sent as plain text.
                sdata = Internals.Utils.EncryptString(sdata, _encdetails.key, _encdetails.iv);

                //Encriptar espacialmente el campo encString
                encstring = Internals.Utils.EncryptString(senc, AppEncryptKey, AppEncryptIV);
            }

            try
            {
                string responsetext = "";
                _LaunchLogEvent("DeleteFile: Call WS", CSEventArgs.CSLogLevel.Extend);
                _LaunchLogEvent("DeleteFile: EncStringEnc: " + encstring, CSEventArgs.CSLogLevel.Extend);
                // The auth block is not written to the log: the entry shows a placeholder when
                // authdata has content and nothing when it is empty, while encstring and the other
                // fields are logged as they are sent.
                _LaunchLogEvent("DeleteFile: AuthDataEnc: " + (string.IsNullOrEmpty(authdata) ? "" : "[oculto]"), CSEventArgs.CSLogLevel.Extend);
                _LaunchLogEvent("DeleteFile: AppName: " + AppName, CSEventArgs.CSLogLevel.Extend);
                _LaunchLogEvent("DeleteFile: AppVersion: " + AppVersion, CSEventArgs.CSLogLevel.Extend);
                
                _LaunchLogEvent("DeleteFile: FileConfigID: " + FileConfigID, CSEventArgs.CSLogLevel.Extend);
                _LaunchLogEvent("DeleteFile: FileName: " + filename, CSEventArgs.CSLogLevel.Extend);
                _LaunchLogEvent("DeleteFile: DataEnc: " + sdata, CSEventArgs.CSLogLevel.Extend);
                _LaunchLogEvent("DeleteFile: FunctionOptionsEnc: " + sfunctionoptions, CSEventArgs.CSLogLevel.Extend);
                
                // Arguments follow the service signature: encstring, authdata, app name and
                // version, then this operation's own fields. An exception thrown by the call
                // itself skips parsing and ends in the general catch at the end.
                responsetext = _WS.DeleteFile(
                    encstring
                    , authdata
                    , AppName
                    , AppVersion
                    
                    , FileConfigID
                    , filename
                    , sdata
                    , sfunctionoptions
                );
                
                // Without MustEncryptData the reply is parsed as received. A decryption failure
                // here is outside the inner try, so it is handled by the general catch.
                string responsetextdec = responsetext;
                if (MustEncryptData)
                {
                    responsetextdec = Internals.Utils.DecryptString(responsetext, _encdetails.key, _encdetails.iv);
                }

                try
                {
                    // The raw, decrypted text is stored before parsing, so it stays on the result
                    // even when deserialization fails.
                    resultado.ResponseRawMessage = responsetextdec;
                    // Any other exception raised inside this inner try lands in the inner catch,
                    // which sets ErrorCode to -1. The WSOperationException thrown by
                    // _CheckAndLaunchGeneralException below goes on to the outer handler.
                    Responses.Resp_DeleteFile_Normal respstructure = JsonConvert.DeserializeObject<Responses.Resp_DeleteFile_Normal>(responsetextdec);
                    // ErrorCode is copied from the reply in both branches; only a non-OK code adds
                    // an error log entry and the WSOperationException carrying that code.
                    if (respstructure.ERR == ConstantesCS.CS_ERR_OK)
                    {
                        resultado.ErrorCode = respstructure.ERR;
                    }
                    else
                    {
                        resultado.ErrorCode = respstructure.ERR;

                        _LaunchLogEvent("DeleteFile: Error: " + respstructure.ERR, CSEventArgs.CSLogLevel.Error);
                        // If the exception is thrown, the outer handler overwrites ErrorCode with
                        // -1, so the server's code then survives only inside the exception and its
                        // message.
                        _CheckAndLaunchGeneralException(new ZensaLor.Classes.WSOperationException("Error al obtener datos", respstructure.ERR));
                    }
                }
                catch (Exception ex) when (!(ex is WSOperationException))
                {
                    // -1 is the value these catch blocks store when no server code could be used,
                    // for example when the reply text is not valid JSON.
                    resultado.ErrorCode = -1;
                    resultado.ErrorMessage = "Error: " + ex.Message;
                }

            }
            catch (WSOperationException ex)
            {
                // Reached when _CheckAndLaunchGeneralException throws a WSOperationException. The
                // result is marked -1 and the same exception is handed back to
                // _CheckAndLaunchGeneralException, so whether the caller sees it depends on that
                // method.
                resultado.ErrorCode = -1;
                resultado.ErrorMessage = "Error: " + ex.Message;
                _CheckAndLaunchGeneralException(ex);
            }
            catch (Exception ex)
            {
                // Other exceptions that escape the inner block, such as those from the service
                // call or from decryption, leave ErrorCode at whatever value it already had and
                // are reported through _LaunchRequestErrorEvent; this catch does not rethrow them
                // itself.
                resultado.ErrorMessage = "Error general: " + ex.Message;
                _LaunchLogEvent("DeleteFile: Error General: " + ex.Message, CSEventArgs.CSLogLevel.Error);
                _LaunchRequestErrorEvent(ex);
            }

            // Every exit that does not throw passes through _LoadErrorMessage, and the object it
            // returns is the one handed back to the caller.
            resultado = _LoadErrorMessage(resultado);

            return resultado;
        }
        
        /// <summary>
        /// Determina si un archivo existe dentro del espacio de la app
        /// </summary>
        /// <param name="FileConfigID">Identificador de la configuración de tipo de archivos</param>
        /// <param name="filename">Nombre del archivo</param>
        /// <param name="datos">Datos del archivo</param>
        /// <returns>El resultado de la comprobación del archivo</returns>
        private ZensaLor.Classes.FileExists_Result _FileExists(
            string FileConfigID
            , string filename
            , Dictionary<string, object> datos
        )
        {
            // Same request sequence as _DeleteFile (default FileConfigID, optional login, JSON
            // fields, optional two-layer encryption); only the service method, the response type
            // and the Existe flag differ.
            _LaunchLogEvent("FileExists", CSEventArgs.CSLogLevel.Debug);
            ZensaLor.Classes.FileExists_Result resultado = new ZensaLor.Classes.FileExists_Result();

            if(string.IsNullOrEmpty(FileConfigID)){
                FileConfigID = DefaultFileConfigID;
            }

            string authdata = "";
            string encstring = "";
            
            string sdata = "";
            string sfunctionoptions = "";

            // Cleared for the same reason as in _DeleteFile, so a token left by an earlier call is
            // not reused unless login sets it again.
            _Token = "";
            //Detalles de la encriptación, si la hubiese
            Internals.EncDetails _encdetails = new Internals.EncDetails();

            if (this.NeedsLogin)
            {
                if (!_LoginUserAndSetToken())
                {
                    _CheckAndLaunchGeneralException(new Exception("Error al autenticar"));
                }
                authdata = JsonConvert.SerializeObject(new Internals.AuthClass()
                {
                    appkey = this.AppRegistryKey,
                    imei = this.DeviceID,
                    apikey = this.ApiKey,
                    apisecret = this.ApiSecret,
                    token = _Token,
                    user = UserName
                }, new JsonSerializerSettings
                {
                    NullValueHandling = NullValueHandling.Ignore
                });
            }

            sdata = JsonConvert.SerializeObject(datos, new JsonSerializerSettings
            {
                NullValueHandling = NullValueHandling.Ignore
            });
            sfunctionoptions = JsonConvert.SerializeObject(new ZensaLor.Options.FunctionOptions(ZensaLor.Options.FunctionOptions.ReturnModeEnum.All, ZensaLor.Options.FunctionOptions.ReturnFormatEnum.JSON).GetStringOptions());

            if (MustEncryptData)
            {
                //Crear clave y llave para la encriptación
                _encdetails.key = Internals.Utils.GenerateRandomString(16);
                _encdetails.iv = Internals.Utils.GenerateRandomString(16);

                //Serializar encripción
                string senc = JsonConvert.SerializeObject(_encdetails);

                //Encriptar campos si es necesario
                authdata = Internals.Utils.EncryptString(authdata, _encdetails.key, _encdetails.iv);
                sdata = Internals.Utils.EncryptString(sdata, _encdetails.key, _encdetails.iv);

                //Encriptar espacialmente el campo encString
                encstring = Internals.Utils.EncryptString(senc, AppEncryptKey, AppEncryptIV);
            }

            try
            {
                string responsetext = "";
                _LaunchLogEvent("FileExists: Call WS", CSEventArgs.CSLogLevel.Extend);
                _LaunchLogEvent("FileExists: EncStringEnc: " + encstring, CSEventArgs.CSLogLevel.Extend);
                _LaunchLogEvent("FileExists: AuthDataEnc: " + (string.IsNullOrEmpty(authdata) ? "" : "[oculto]"), CSEventArgs.CSLogLevel.Extend);
                _LaunchLogEvent("FileExists: AppName: " + AppName, CSEventArgs.CSLogLevel.Extend);
                _LaunchLogEvent("FileExists: AppVersion: " + AppVersion, CSEventArgs.CSLogLevel.Extend);
                
                _LaunchLogEvent("FileExists: FileConfigID: " + FileConfigID, CSEventArgs.CSLogLevel.Extend);
                _LaunchLogEvent("FileExists: FileName: " + filename, CSEventArgs.CSLogLevel.Extend);
                _LaunchLogEvent("FileExists: DataEnc: " + sdata, CSEventArgs.CSLogLevel.Extend);
                _LaunchLogEvent("FileExists: FunctionOptionsEnc: " + sfunctionoptions, CSEventArgs.CSLogLevel.Extend);
                
                // The encrypted and plain-text arguments are the same as for DeleteFile; only the
                // service endpoint differs.
                responsetext = _WS.FileExists(
                    encstring
                    , authdata
                    , AppName
                    , AppVersion
                    
                    , FileConfigID
                    , filename
                    , sdata
                    , sfunctionoptions
                );
                
                string responsetextdec = responsetext;
                if (MustEncryptData)
                {
                    responsetextdec = Internals.Utils.DecryptString(responsetext, _encdetails.key, _encdetails.iv);
                }

                try
                {
                    resultado.ResponseRawMessage = responsetextdec;
                    // Any other exception raised inside this inner try lands in the inner catch,
                    // which sets ErrorCode to -1. The WSOperationException thrown by
                    // _CheckAndLaunchGeneralException below goes on to the outer handler.
                    Responses.Resp_FileExists_Normal respstructure = JsonConvert.DeserializeObject<Responses.Resp_FileExists_Normal>(responsetextdec);
                    if (respstructure.ERR == ConstantesCS.CS_ERR_OK)
                    {
                        resultado.ErrorCode = respstructure.ERR;
                        // Existe is set only from an OK reply; on every error path it keeps its
                        // initial value, so it is meaningful only together with an OK ErrorCode.
                        resultado.Existe = respstructure.RES.Exists;
                    }
                    else
                    {
                        resultado.ErrorCode = respstructure.ERR;

                        _LaunchLogEvent("FileExists: Error: " + respstructure.ERR, CSEventArgs.CSLogLevel.Error);
                        _CheckAndLaunchGeneralException(new ZensaLor.Classes.WSOperationException("Error al obtener datos", respstructure.ERR));
                    }
                }
                catch (Exception ex) when (!(ex is WSOperationException))
                {
                    // A reply that cannot be parsed, or whose RES is missing so that reading
                    // Exists throws, ends here with ErrorCode -1.
                    resultado.ErrorCode = -1;
                    resultado.ErrorMessage = "Error: " + ex.Message;
                }

            }
            catch (WSOperationException ex)
            {
                resultado.ErrorCode = -1;
                resultado.ErrorMessage = "Error: " + ex.Message;
                _CheckAndLaunchGeneralException(ex);
            }
            catch (Exception ex)
            {
                resultado.ErrorMessage = "Error general: " + ex.Message;
                _LaunchLogEvent("FileExists: Error General: " + ex.Message, CSEventArgs.CSLogLevel.Error);
                _LaunchRequestErrorEvent(ex);
            }

            resultado = _LoadErrorMessage(resultado);

            return resultado;
        }

        /// <summary>
        /// Hace login si es necesario y devuelve AuthData como lo montan _DeleteFile y _FileExists.
        /// Con MustEncryptData crea en encdetails la clave y el IV de la llamada, cifra AuthData
        /// con ellos y devuelve en encstring ese par cifrado con la clave de la app.
        /// </summary>
        private string _GetFileAuthData(Internals.EncDetails encdetails, out string encstring)
        {
            // encdetails is filled in place. After return, the caller's object holds this call's
            // key and IV, and the same object must then be passed to _EncryptIfNeeded and
            // _DecryptIfNeeded; calling those before this helper has filled it would not use this
            // call's pair.
            string authdata = "";
            encstring = "";
            // Clears the shared token before any login, as the older per-method code does.
            _Token = "";

            if (this.NeedsLogin)
            {
                // The callers invoke this helper inside their own try blocks, so anything thrown
                // here is handled by their catch clauses rather than reaching their caller
                // directly.
                if (!_LoginUserAndSetToken())
                {
                    _CheckAndLaunchGeneralException(new Exception("Error al autenticar"));
                }
                authdata = JsonConvert.SerializeObject(new Internals.AuthClass()
                {
                    appkey = this.AppRegistryKey,
                    imei = this.DeviceID,
                    apikey = this.ApiKey,
                    apisecret = this.ApiSecret,
                    token = _Token,
                    user = UserName
                }, new JsonSerializerSettings
                {
                    NullValueHandling = NullValueHandling.Ignore
                });
            }

            // Only authdata is encrypted here; each caller encrypts its own payload afterwards
            // with _EncryptIfNeeded, using the pair just stored in encdetails.
            if (MustEncryptData)
            {
                encdetails.key = Internals.Utils.GenerateRandomString(16);
                encdetails.iv = Internals.Utils.GenerateRandomString(16);
                authdata = Internals.Utils.EncryptString(authdata, encdetails.key, encdetails.iv);
                // The per-call pair is serialized to JSON and encrypted with the app key and IV,
                // producing the value the service receives as encstring.
                encstring = Internals.Utils.EncryptString(JsonConvert.SerializeObject(encdetails), AppEncryptKey, AppEncryptIV);
            }
            return authdata;
        }

        /// <summary>
        /// Cifra con la clave de la llamada cuando MustEncryptData está activo.
        /// </summary>
        private string _EncryptIfNeeded(string texto, Internals.EncDetails encdetails)
        {
            // Returns the text unchanged when encryption is off, so callers can route every
            // payload through it without checking MustEncryptData themselves.
            return MustEncryptData ? Internals.Utils.EncryptString(texto, encdetails.key, encdetails.iv) : texto;
        }

        /// <summary>
        /// Counterpart of _EncryptIfNeeded for replies: with MustEncryptData set, the text is
        /// decrypted with the per-call pair filled by _GetFileAuthData; otherwise it is returned as
        /// is.
        /// </summary>
        private string _DecryptIfNeeded(string texto, Internals.EncDetails encdetails)
        {
            return MustEncryptData ? Internals.Utils.DecryptString(texto, encdetails.key, encdetails.iv) : texto;
        }

        /// <summary>
        /// Sube un fichero por partes del tamaño de opciones.MaxFilePacket. El servidor da el
        /// FileID en la primera parte y, en la última, Finished, el SHA y el registro guardado en
        /// la tabla si las opciones la nombran. Cierra el stream leído.
        /// </summary>
        private UploadFile_Result _UploadFile(System.IO.Stream stFichero, ZensaLor.Internals.UploadFileOptionsClass opciones)
        {
            _LaunchLogEvent("UploadFile", CSEventArgs.CSLogLevel.Debug);
            UploadFile_Result res = new UploadFile_Result();
            // One EncDetails serves the whole upload: every part is encrypted, and every reply
            // decrypted, with the pair that _GetFileAuthData stores in it below.
            Internals.EncDetails _encdetails = new Internals.EncDetails();

            try
            {
                string encstring;
                string authdata = _GetFileAuthData(_encdetails, out encstring);
                // opciones.Datos is serialized and encrypted once, and the same sdata is sent with
                // every part.
                string sdata = _EncryptIfNeeded(JsonConvert.SerializeObject(opciones.Datos, new JsonSerializerSettings { NullValueHandling = NullValueHandling.Ignore }), _encdetails);
                string sfunctionoptions = JsonConvert.SerializeObject(new ZensaLor.Options.FunctionOptions(ZensaLor.Options.FunctionOptions.ReturnModeEnum.All, ZensaLor.Options.FunctionOptions.ReturnFormatEnum.JSON).GetStringOptions());

                // Example: a 2,500-byte stream with MaxFilePacket 1,000 gives Ceiling(2.5) = 3
                // parts. An empty stream gives 0 parts, so no request is sent and only the start
                // and finish events fire.
                long sizeOfPart = opciones.MaxFilePacket;
                // A MaxFilePacket of 0 makes the quotient infinite, or NaN for an empty stream,
                // and Convert.ToInt32 then throws OverflowException, which the general catch
                // reports.
                int numberofparts = Convert.ToInt32(Math.Ceiling(stFichero.Length / (double)sizeOfPart));

                // Per-part metadata, sent unencrypted as strdata. WSFileID starts empty and is
                // replaced by the FileID of each OK reply, so later parts carry the ID returned
                // for the earlier ones. WSFilePart changes per part, while WSTotalFileParts stays
                // fixed.
                var data = new Dictionary<string, object>
                {
                    { "WSFileID", "" },
                    { "WSFilePart", 0 },
                    { "WSTotalFileParts", numberofparts },
                    { "TableName", opciones.TableName },
                    { "FieldName", opciones.FieldName },
                    { "MimeFieldName", opciones.MimeFieldName },
                    { "ActionsFieldName", opciones.ActionsFieldName },
                    { "TableVersion", opciones.TableVersion },
                    { "DocmanagerCompatible", opciones.DocmanagerCompatible },
                    { "ModoNombre", opciones.ModoNombre.ToString() },
                    { "ModoAccion", opciones.ModoAccion.ToString() }
                };

                // The start event reports part 0 and passes -1 where the progress and finish
                // events pass a part length and a stream position; the total is stFichero.Length.
                OnCSFileUploadStart(this, new CSEventArgs.CSFileTransferProgressArguments(opciones.FileName, opciones.FileConfigID, 0, sizeOfPart, -1L, stFichero.Length, -1L, opciones.Tag));

                for (int i = 0; i < numberofparts; i++)
                {
                    // Continuing the example, parts 0 and 1 get 1,000-byte buffers and part 2 gets
                    // Min(1000, 2500 - 2000) = 500. Sizes are computed from Length, not from
                    // Position, so reading is expected to start at the beginning of the stream.
                    byte[] bufferFichero = new byte[Math.Min(sizeOfPart, stFichero.Length - sizeOfPart * i)];
                    stFichero.Read(bufferFichero, 0, bufferFichero.Length);
                    // Part numbers sent to the server are 1-based even though the loop index
                    // starts at 0.
                    data["WSFilePart"] = (i + 1);
                    string strdata = JsonConvert.SerializeObject(data);

                    _LaunchLogEvent("UploadFile: Call WS", CSEventArgs.CSLogLevel.DebugVerbose);
                    _LaunchLogEvent("UploadFile: FileConfigID: " + opciones.FileConfigID, CSEventArgs.CSLogLevel.DebugVerbose);
                    _LaunchLogEvent("UploadFile: FileName: " + opciones.FileName, CSEventArgs.CSLogLevel.DebugVerbose);
                    _LaunchLogEvent("UploadFile: OtherJSONData: " + strdata, CSEventArgs.CSLogLevel.DebugVerbose);

                    // Progress is raised before the part is sent; Position already includes this
                    // part's bytes because the Read above advanced it.
                    OnCSFileUploadProgress(this, new CSEventArgs.CSFileTransferProgressArguments(opciones.FileName, opciones.FileConfigID, i + 1, sizeOfPart, bufferFichero.Length, stFichero.Length, stFichero.Position, opciones.Tag));

                    // Each chunk is Base64-encoded and then encrypted with the per-call pair,
                    // while strdata and sfunctionoptions travel as plain text; encstring and
                    // authdata are the same for every part.
                    string responsetext = _WS.UploadFile(encstring, authdata, AppName, AppVersion, opciones.FileConfigID, opciones.FileName, sdata,
                        _EncryptIfNeeded(Convert.ToBase64String(bufferFichero), _encdetails), strdata, sfunctionoptions);

                    try
                    {
                        // Decryption sits inside the inner try, so a reply that cannot be
                        // decrypted stops the upload with ErrorCode -1 instead of reaching the
                        // general catch.
                        res.ResponseRawMessage = _DecryptIfNeeded(responsetext, _encdetails);
                        Resp_UploadFile_Normal r = JsonConvert.DeserializeObject<Resp_UploadFile_Normal>(res.ResponseRawMessage);
                        // ErrorCode is overwritten on every reply, so after the loop it holds the
                        // code of the last part processed.
                        res.ErrorCode = r.ERR;
                        if (r.ERR == ConstantesCS.CS_ERR_OK)
                        {
                            // Writing the ID back into data makes the next iteration's strdata
                            // carry the server's file ID.
                            data["WSFileID"] = r.RES.FileID;
                            // Result fields are filled only from a reply with Finished set; if the
                            // loop ends without one, FileID, SHA and the other fields keep their
                            // initial values.
                            if (r.RES.Finished)
                            {
                                res.FileID = r.RES.FileID;
                                res.Finished = r.RES.Finished;
                                res.SHA = r.RES.SHA;
                                // Only the first SAVERESULT entry is copied, and LSD and RegFileID
                                // are copied only when at least one entry exists.
                                if (r.RES.SAVERESULT.Count > 0)
                                {
                                    res.DatosGuardadosEnTabla = r.RES.SAVERESULT[0];
                                    res.LSD = r.RES.LSD;
                                    res.RegFileID = r.RES.RegFileID;
                                }
                            }
                        }
                        else
                        {
                            // ERRSAVE is read from the error reply before the exception is raised;
                            // the break stops sending further parts when
                            // _CheckAndLaunchGeneralException returns without throwing.
                            res.ErrorSave = r.RES.ERRSAVE;
                            _LaunchLogEvent("UploadFile: Error: " + r.ERR, CSEventArgs.CSLogLevel.Error);
                            _CheckAndLaunchGeneralException(new WSOperationException("Error al subir el fichero", r.ERR));
                            break;
                        }
                    }
                    catch (Exception exc) when (!(exc is WSOperationException))
                    {
                        // A reply that cannot be decrypted or parsed ends the upload at this part
                        // with -1, and no later part is sent.
                        res.ErrorCode = -1;
                        res.ErrorMessage = "Error: " + exc.Message;
                        break;
                    }
                }

                // Runs after a break as well as after the last part, and it always passes
                // numberofparts and the full stream length, whatever number of parts was actually
                // sent.
                OnCSFileUploadFinish(this, new CSEventArgs.CSFileTransferProgressArguments(opciones.FileName, opciones.FileConfigID, numberofparts, sizeOfPart, stFichero.Length, stFichero.Length, stFichero.Length, opciones.Tag));
                // Close runs only when the try block completes; when an exception reaches the
                // catch clauses below, neither the finish event nor Close runs.
                stFichero.Close();
            }
            catch (WSOperationException exc)
            {
                // Marks the failure with -1, keeps the exception text and passes the exception
                // back to _CheckAndLaunchGeneralException, which decides whether it propagates.
                res.ErrorCode = -1;
                res.ErrorMessage = "Error: " + exc.Message;
                _CheckAndLaunchGeneralException(exc);
            }
            catch (Exception exc)
            {
                // Covers errors such as a stream without a readable Length or a failed service
                // call; ErrorCode keeps the last server value it was given, if any.
                res.ErrorMessage = "Error general: " + exc.Message;
                _LaunchLogEvent("UploadFile: Error General: " + exc.Message, CSEventArgs.CSLogLevel.Error);
                _LaunchRequestErrorEvent(exc);
            }

            res = _LoadErrorMessage(res);
            return res;
        }

        /// <summary>
        /// Baja un fichero por partes de filepacketsize bytes y las escribe en stDestino, que no se
        /// cierra. SetDownloadOK va en cada petición y el servidor lo aplica al servir la última.
        /// </summary>
        private DownloadFile_Result _DownloadFile(System.IO.Stream stDestino, string FileConfigID, string filename, Dictionary<string, object> datos, bool SetDownloadOKAtFinish, long filepacketsize, object tag)
        {
            _LaunchLogEvent("DownloadFile", CSEventArgs.CSLogLevel.Debug);
            DownloadFile_Result res = new DownloadFile_Result();
            Internals.EncDetails _encdetails = new Internals.EncDetails();

            // A null or empty FileConfigID falls back to DefaultFileConfigID before the events and
            // requests use it.
            if (string.IsNullOrEmpty(FileConfigID))
            {
                FileConfigID = DefaultFileConfigID;
            }

            try
            {
                string encstring;
                string authdata = _GetFileAuthData(_encdetails, out encstring);
                string sdata = _EncryptIfNeeded(JsonConvert.SerializeObject(datos, new JsonSerializerSettings { NullValueHandling = NullValueHandling.Ignore }), _encdetails);
                string sfunctionoptions = JsonConvert.SerializeObject(new ZensaLor.Options.FunctionOptions(ZensaLor.Options.FunctionOptions.ReturnModeEnum.All, ZensaLor.Options.FunctionOptions.ReturnFormatEnum.JSON).GetStringOptions());

                // Per-request metadata: WSFilePart is rewritten each round, while WSSizeOfPart and
                // SetDownloadOK stay the same for the whole download.
                var dataobject = new Dictionary<string, object>
                {
                    { "WSFilePart", 0 },
                    { "WSSizeOfPart", filepacketsize },
                    { "SetDownloadOK", SetDownloadOKAtFinish }
                };

                bool endofdownload = false;
                // Part numbers start at 1, and numparts is incremented after each OK part, so
                // after the final part it is one past the last part number.
                int numparts = 1;

                // The total size is only known from the replies, so the start event passes -1 in
                // the slot where progress events pass the server's Size.
                OnCSFileDownloadStart(this, new CSEventArgs.CSFileTransferProgressArguments(filename, FileConfigID, 0, filepacketsize, -1L, -1L, -1L, tag));

                // The loop has no part limit of its own: it ends on the size check below, on a
                // non-OK reply, on an unreadable reply or on an exception.
                while (!endofdownload)
                {
                    dataobject["WSFilePart"] = numparts;
                    string strdata = JsonConvert.SerializeObject(dataobject);

                    _LaunchLogEvent("DownloadFile: Call WS", CSEventArgs.CSLogLevel.DebugVerbose);
                    _LaunchLogEvent("DownloadFile: FileConfigID: " + FileConfigID, CSEventArgs.CSLogLevel.DebugVerbose);
                    _LaunchLogEvent("DownloadFile: FileName: " + filename, CSEventArgs.CSLogLevel.DebugVerbose);
                    _LaunchLogEvent("DownloadFile: OtherJSONData: " + strdata, CSEventArgs.CSLogLevel.DebugVerbose);

                    // Unlike the upload, no file data travels in the request; strdata is plain
                    // JSON and only sdata is encrypted.
                    string responsetext = _WS.DownloadFile(encstring, authdata, AppName, AppVersion, FileConfigID, filename, sdata, strdata, sfunctionoptions);

                    try
                    {
                        res.ResponseRawMessage = _DecryptIfNeeded(responsetext, _encdetails);
                        Resp_DownloadFile_Normal r = JsonConvert.DeserializeObject<Resp_DownloadFile_Normal>(res.ResponseRawMessage);
                        res.ErrorCode = r.ERR;
                        if (r.ERR == ConstantesCS.CS_ERR_OK)
                        {
                            // Each part arrives as Base64 in FileData and is written straight to
                            // stDestino, so parts already written stay in the stream if a later
                            // part fails.
                            byte[] fileBytes = Convert.FromBase64String(r.RES.FileData);
                            stDestino.Write(fileBytes, 0, fileBytes.Length);

                            // Bytes so far are computed, not read from the stream: with 1,000-byte
                            // packets, a third part of 500 bytes reports 1000 * 2 + 500 = 2,500.
                            OnCSFileDownloadProgress(this, new CSEventArgs.CSFileTransferProgressArguments(filename, FileConfigID, numparts, filepacketsize, fileBytes.Length, r.RES.Size, filepacketsize * (numparts - 1) + fileBytes.Length, tag));

                            // Example: a Size of 2,500 with filepacketsize 1,000 finishes at part
                            // 3, since 2,500 <= 3,000 while 2,500 > 2,000. A Size of 0 finishes
                            // after the first part. With filepacketsize 0 the right side is always
                            // 0, so only a Size of 0 or less ends the loop here.
                            if (r.RES.Size <= (filepacketsize * numparts))
                            {
                                endofdownload = true;
                                // Name, Mime, Size and SHA are taken only from the reply to the
                                // final part.
                                res.Mime = r.RES.Mime;
                                res.Name = r.RES.Name;
                                res.Size = r.RES.Size;
                                res.SHA = r.RES.SHA;
                            }
                            numparts += 1;
                        }
                        else
                        {
                            _LaunchLogEvent("DownloadFile: Error: " + r.ERR, CSEventArgs.CSLogLevel.Error);
                            // If _CheckAndLaunchGeneralException returns instead of throwing, the
                            // break ends the download with the server's ERR left in ErrorCode.
                            _CheckAndLaunchGeneralException(new WSOperationException("Error al descargar el fichero", r.ERR));
                            break;
                        }
                    }
                    catch (Exception exc) when (!(exc is WSOperationException))
                    {
                        // A reply that cannot be decrypted, parsed or Base64-decoded stops the
                        // download with -1 after the parts already written.
                        res.ErrorCode = -1;
                        res.ErrorMessage = "Error: " + exc.Message;
                        break;
                    }
                }

                // numparts - 1 is the last part number received. res.Size is filled only when the
                // final part arrived, so after an early exit this event passes whatever Size the
                // result started with.
                OnCSFileDownloadFinish(this, new CSEventArgs.CSFileTransferProgressArguments(filename, FileConfigID, numparts - 1, filepacketsize, res.Size, res.Size, res.Size, tag));
            }
            catch (WSOperationException exc)
            {
                res.ErrorCode = -1;
                res.ErrorMessage = "Error: " + exc.Message;
                // Same handling as in the upload: -1, the exception text, and the exception handed
                // back to _CheckAndLaunchGeneralException.
                _CheckAndLaunchGeneralException(exc);
            }
            catch (Exception exc)
            {
                res.ErrorMessage = "Error general: " + exc.Message;
                _LaunchLogEvent("DownloadFile: Error General: " + exc.Message, CSEventArgs.CSLogLevel.Error);
                _LaunchRequestErrorEvent(exc);
            }

            res = _LoadErrorMessage(res);
            return res;
        }

        /// <summary>
        /// Lista los ficheros de un tipo (FileConfigID) que casan con los datos.
        /// </summary>
        private GetListOfFiles_Result _GetListOfFiles(string FileConfigID, Dictionary<string, object> datos)
        {
            _LaunchLogEvent("GetListOfFiles", CSEventArgs.CSLogLevel.Debug);
            GetListOfFiles_Result resultado = new GetListOfFiles_Result();
            Internals.EncDetails _encdetails = new Internals.EncDetails();

            // A null or empty FileConfigID falls back to DefaultFileConfigID before the request is
            // built.
            if (string.IsNullOrEmpty(FileConfigID))
            {
                FileConfigID = DefaultFileConfigID;
            }

            try
            {
                string encstring;
                string authdata = _GetFileAuthData(_encdetails, out encstring);
                string sdata = _EncryptIfNeeded(JsonConvert.SerializeObject(datos, new JsonSerializerSettings { NullValueHandling = NullValueHandling.Ignore }), _encdetails);
                string sfunctionoptions = JsonConvert.SerializeObject(new ZensaLor.Options.FunctionOptions(ZensaLor.Options.FunctionOptions.ReturnModeEnum.All, ZensaLor.Options.FunctionOptions.ReturnFormatEnum.JSON).GetStringOptions());

                // Only the call marker and FileConfigID are logged for this request, both at
                // Extend level.
                _LaunchLogEvent("GetListOfFiles: Call WS", CSEventArgs.CSLogLevel.Extend);
                _LaunchLogEvent("GetListOfFiles: FileConfigID: " + FileConfigID, CSEventArgs.CSLogLevel.Extend);

                string responsetext = _WS.GetListOfFiles(encstring, authdata, AppName, AppVersion, FileConfigID, sdata, sfunctionoptions);

                try
                {
                    // Decryption happens inside the inner try, so a reply that cannot be decrypted
                    // becomes ErrorCode -1 rather than a request error event.
                    resultado.ResponseRawMessage = _DecryptIfNeeded(responsetext, _encdetails);
                    Resp_GetListOfFiles_Normal respstructure = JsonConvert.DeserializeObject<Resp_GetListOfFiles_Normal>(resultado.ResponseRawMessage);
                    resultado.ErrorCode = respstructure.ERR;
                    if (respstructure.ERR == ConstantesCS.CS_ERR_OK)
                    {
                        // Each server record is copied into a new File_Record with Name, Mime, SHA
                        // and Size; an OK reply with an empty RES adds nothing to ListaFicheros.
                        foreach (Resp_DownloadFile_Record f in respstructure.RES)
                        {
                            resultado.ListaFicheros.Add(new File_Record { Name = f.Name, Mime = f.Mime, SHA = f.SHA, Size = f.Size });
                        }
                    }
                    else
                    {
                        _LaunchLogEvent("GetListOfFiles: Error: " + respstructure.ERR, CSEventArgs.CSLogLevel.Error);
                        _CheckAndLaunchGeneralException(new WSOperationException("Error al obtener datos", respstructure.ERR));
                    }
                }
                catch (Exception ex) when (!(ex is WSOperationException))
                {
                    // Also catches a null RES on an OK reply, which makes the foreach throw;
                    // entries added before a failure stay in ListaFicheros.
                    resultado.ErrorCode = -1;
                    resultado.ErrorMessage = "Error: " + ex.Message;
                }
            }
            catch (WSOperationException ex)
            {
                resultado.ErrorCode = -1;
                resultado.ErrorMessage = "Error: " + ex.Message;
                _CheckAndLaunchGeneralException(ex);
            }
            catch (Exception ex)
            {
                resultado.ErrorMessage = "Error general: " + ex.Message;
                _LaunchLogEvent("GetListOfFiles: Error General: " + ex.Message, CSEventArgs.CSLogLevel.Error);
                _LaunchRequestErrorEvent(ex);
            }

            resultado = _LoadErrorMessage(resultado);
            return resultado;
        }

        /// <summary>
        /// Obtiene un campo determinado de la configuración
        /// </summary>
        /// <param name="fieldname">Campo a obtener</param>
        /// <returns>Valor obtenido</returns>
        private string _GetAccessField(string fieldname)
        {
            // Any failure inside the try, a non-OK ERR and a missing VAL all return an empty
            // string, so the return value alone cannot tell an empty field from a failed request.
            string result = "";

            string authdata = "";
            string encstring = "";
            string sdata = "";
            string sfunctionoptions = "";
            _Token = "";
            //Detalles de la encriptación, si la hubiese
            Internals.EncDetails _encdetails = new Internals.EncDetails();

            // Login runs outside the try, so an exception thrown on authentication failure goes
            // straight to the caller; the later failures are swallowed into an empty result.
            if (this.NeedsLogin)
            {
                if (!_LoginUserAndSetToken())
                {
                    _CheckAndLaunchGeneralException(new Exception("Error al autenticar"));
                }
                authdata = JsonConvert.SerializeObject(new Internals.AuthClass()
                {
                    appkey = this.AppRegistryKey,
                    imei = this.DeviceID,
                    apikey = this.ApiKey,
                    apisecret = this.ApiSecret,
                    token = _Token,
                    user = UserName
                }, new JsonSerializerSettings
                {
                    NullValueHandling = NullValueHandling.Ignore
                });
            }
            sfunctionoptions = JsonConvert.SerializeObject(new ZensaLor.Options.FunctionOptions(ZensaLor.Options.FunctionOptions.ReturnModeEnum.All, ZensaLor.Options.FunctionOptions.ReturnFormatEnum.JSON).GetStringOptions());

            // Same two-layer scheme as _DeleteFile, but only authdata is encrypted with the
            // per-call pair; FieldToReturn and the other entries travel as plain text.
            if (MustEncryptData)
            {
                //Crear clave y llave para la encriptación
                _encdetails.key = Internals.Utils.GenerateRandomString(16);
                _encdetails.iv = Internals.Utils.GenerateRandomString(16);

                //Serializar encripción
                string senc = JsonConvert.SerializeObject(_encdetails);

                //Encriptar campos si es necesario
                authdata = Internals.Utils.EncryptString(authdata, _encdetails.key, _encdetails.iv);

                //Encriptar espacialmente el campo encString
                encstring = Internals.Utils.EncryptString(senc, AppEncryptKey, AppEncryptIV);
            }

            try
            {
                // The keys must match the parameter names that DorraTroFunction passes to
                // ServerGetAccessControlField. Options is always sent empty here.
                Dictionary<string, string> CSFunctionData = new Dictionary<string, string>();
                CSFunctionData.Add("EncString", encstring);
                CSFunctionData.Add("AuthData", authdata);
                CSFunctionData.Add("AppName", AppName);
                CSFunctionData.Add("AppVersion", AppVersion);
                CSFunctionData.Add("FieldToReturn", fieldname);
                CSFunctionData.Add("Options", sdata);
                CSFunctionData.Add("FunctionOptions", sfunctionoptions);
                
                // The reply text of DorraTroFunction is decrypted with this call's pair and then
                // parsed below.
                string strsrvresp = DorraTroFunction("ServerGetAccessControlField", CSFunctionData);

                string resultdec = strsrvresp;
                if (MustEncryptData)
                {
                    resultdec = Internals.Utils.DecryptString(strsrvresp, _encdetails.key, _encdetails.iv);
                }

                // The reply is read as a flat string dictionary. ERR goes through Convert.ToInt32,
                // so an ERR text that is not a number throws FormatException, and the method
                // returns the empty string.
                Dictionary<string, string> desresult = JsonConvert.DeserializeObject<Dictionary<string, string>>(resultdec);

                if (desresult.ContainsKey("ERR") && Convert.ToInt32(desresult["ERR"]) == ConstantesCS.CS_ERR_OK)
                {
                    // A reply without VAL yields an empty string rather than an exception.
                    result = desresult.ContainsKey("VAL") ? desresult["VAL"] : "";
                }
            }
            catch (Exception ex)
            {
                // Every exception here, WSOperationException included, goes to
                // _LaunchRequestErrorEvent, and this block does not throw anything itself.
                _LaunchRequestErrorEvent(ex);
            }
            return result;
        }

        /// <summary>
        /// Same flow as _GetAccessField, with the queried user sent separately as UserName; the
        /// auth block still carries this.UserName, so the authenticated user and the queried user
        /// can differ.
        /// </summary>
        private string _GetAccessFieldOfUser(string fieldname, string username)
        {
            string result = "";

            string authdata = "";
            string encstring = "";
            string sdata = "";
            string sfunctionoptions = "";
            _Token = "";
            //Detalles de la encriptación, si la hubiese
            Internals.EncDetails _encdetails = new Internals.EncDetails();

            if (this.NeedsLogin)
            {
                if (!_LoginUserAndSetToken())
                {
                    _CheckAndLaunchGeneralException(new Exception("Error al autenticar"));
                }
                authdata = JsonConvert.SerializeObject(new Internals.AuthClass()
                {
                    appkey = this.AppRegistryKey,
                    imei = this.DeviceID,
                    apikey = this.ApiKey,
                    apisecret = this.ApiSecret,
                    token = _Token,
                    user = UserName
                }, new JsonSerializerSettings
                {
                    NullValueHandling = NullValueHandling.Ignore
                });
            }
            sfunctionoptions = JsonConvert.SerializeObject(new ZensaLor.Options.FunctionOptions(ZensaLor.Options.FunctionOptions.ReturnModeEnum.All, ZensaLor.Options.FunctionOptions.ReturnFormatEnum.JSON).GetStringOptions());

            if (MustEncryptData)
            {
                //Crear clave y llave para la encriptación
                _encdetails.key = Internals.Utils.GenerateRandomString(16);
                _encdetails.iv = Internals.Utils.GenerateRandomString(16);

                //Serializar encripción
                string senc = JsonConvert.SerializeObject(_encdetails);

                //Encriptar campos si es necesario
                authdata = Internals.Utils.EncryptString(authdata, _encdetails.key, _encdetails.iv);

                //Encriptar espacialmente el campo encString
                encstring = Internals.Utils.EncryptString(senc, AppEncryptKey, AppEncryptIV);
            }

            try
            {
                Dictionary<string, string> CSFunctionData = new Dictionary<string, string>();
                CSFunctionData.Add("EncString", encstring);
                CSFunctionData.Add("AuthData", authdata);
                CSFunctionData.Add("AppName", AppName);
                CSFunctionData.Add("AppVersion", AppVersion);
                CSFunctionData.Add("FieldToReturn", fieldname);
                // This key carries the username argument, not this.UserName, which travels only
                // inside the auth block.
                CSFunctionData.Add("UserName", username);
                CSFunctionData.Add("Options", sdata);
                CSFunctionData.Add("FunctionOptions", sfunctionoptions);
                
                // Only the server function name and the extra UserName entry differ from
                // _GetAccessField; the reply is handled the same way.
                string strsrvresp = DorraTroFunction("ServerGetAccessControlFieldOfUser", CSFunctionData);

                string resultdec = strsrvresp;
                if (MustEncryptData)
                {
                    resultdec = Internals.Utils.DecryptString(strsrvresp, _encdetails.key, _encdetails.iv);
                }

                Dictionary<string, string> desresult = JsonConvert.DeserializeObject<Dictionary<string, string>>(resultdec);

                if (desresult.ContainsKey("ERR") && Convert.ToInt32(desresult["ERR"]) == ConstantesCS.CS_ERR_OK)
                {
                    result = desresult.ContainsKey("VAL") ? desresult["VAL"] : "";
                }
            }
            catch (Exception ex)
            {
                _LaunchRequestErrorEvent(ex);
            }
            return result;
        }
        
        /// <summary>
        /// Same flow as _GetAccessFieldOfUser, with userappname added to the request as
        /// UserAppName.
        /// </summary>
        private string _GetAccessFieldOfUserAndApp(string fieldname, string username, string userappname)
        {
            string result = "";

            string authdata = "";
            string encstring = "";
            string sdata = "";
            string sfunctionoptions = "";
            _Token = "";
            //Detalles de la encriptación, si la hubiese
            Internals.EncDetails _encdetails = new Internals.EncDetails();

            if (this.NeedsLogin)
            {
                if (!_LoginUserAndSetToken())
                {
                    _CheckAndLaunchGeneralException(new Exception("Error al autenticar"));
                }
                authdata = JsonConvert.SerializeObject(new Internals.AuthClass()
                {
                    appkey = this.AppRegistryKey,
                    imei = this.DeviceID,
                    apikey = this.ApiKey,
                    apisecret = this.ApiSecret,
                    token = _Token,
                    user = UserName
                }, new JsonSerializerSettings
                {
                    NullValueHandling = NullValueHandling.Ignore
                });
            }
            sfunctionoptions = JsonConvert.SerializeObject(new ZensaLor.Options.FunctionOptions(ZensaLor.Options.FunctionOptions.ReturnModeEnum.All, ZensaLor.Options.FunctionOptions.ReturnFormatEnum.JSON).GetStringOptions());

            if (MustEncryptData)
            {
                //Crear clave y llave para la encriptación
                _encdetails.key = Internals.Utils.GenerateRandomString(16);
                _encdetails.iv = Internals.Utils.GenerateRandomString(16);

                //Serializar encripción
                string senc = JsonConvert.SerializeObject(_encdetails);

                //Encriptar campos si es necesario
                authdata = Internals.Utils.EncryptString(authdata, _encdetails.key, _encdetails.iv);

                //Encriptar espacialmente el campo encString
                encstring = Internals.Utils.EncryptString(senc, AppEncryptKey, AppEncryptIV);
            }

            try
            {
                Dictionary<string, string> CSFunctionData = new Dictionary<string, string>();
                CSFunctionData.Add("EncString", encstring);
                CSFunctionData.Add("AuthData", authdata);
                CSFunctionData.Add("AppName", AppName);
                CSFunctionData.Add("AppVersion", AppVersion);
                CSFunctionData.Add("FieldToReturn", fieldname);
                CSFunctionData.Add("UserName", username);
                CSFunctionData.Add("UserAppName", userappname);
                CSFunctionData.Add("Options", sdata);
                CSFunctionData.Add("FunctionOptions", sfunctionoptions);
                
                // Only the server function name and the UserAppName entry differ from
                // _GetAccessFieldOfUser; errors likewise return an empty string.
                string strsrvresp = DorraTroFunction("ServerGetAccessControlFieldOfUserAndApp", CSFunctionData);

                string resultdec = strsrvresp;
                if (MustEncryptData)
                {
                    resultdec = Internals.Utils.DecryptString(strsrvresp, _encdetails.key, _encdetails.iv);
                }

                Dictionary<string, string> desresult = JsonConvert.DeserializeObject<Dictionary<string, string>>(resultdec);

                if (desresult.ContainsKey("ERR") && Convert.ToInt32(desresult["ERR"]) == ConstantesCS.CS_ERR_OK)
                {
                    result = desresult.ContainsKey("VAL") ? desresult["VAL"] : "";
                }
            }
            catch (Exception ex)
            {
                _LaunchRequestErrorEvent(ex);
            }
            return result;
        }
        
        /// <summary>
        /// Same request flow as the access-field readers, but it sends a field name and a value as
        /// FieldOfConnection and ValueOfConnection and parses the reply into a typed response
        /// instead of a flat dictionary.
        /// </summary>
        private Dictionary<string, string> _GetConnectionDetails(string fieldname, string idvalue)
        {
            // Starting from an empty dictionary means every failure path returns an empty
            // dictionary, not null.
            Dictionary<string, string> result = new Dictionary<string, string>();

            string authdata = "";
            string encstring = "";
            string sdata = "";
            string sfunctionoptions = "";
            _Token = "";
            //Detalles de la encriptación, si la hubiese
            Internals.EncDetails _encdetails = new Internals.EncDetails();

            if (this.NeedsLogin)
            {
                if (!_LoginUserAndSetToken())
                {
                    _CheckAndLaunchGeneralException(new Exception("Error al autenticar"));
                }
                authdata = JsonConvert.SerializeObject(new Internals.AuthClass()
                {
                    appkey = this.AppRegistryKey,
                    imei = this.DeviceID,
                    apikey = this.ApiKey,
                    apisecret = this.ApiSecret,
                    token = _Token,
                    user = UserName
                }, new JsonSerializerSettings
                {
                    NullValueHandling = NullValueHandling.Ignore
                });
            }
            sfunctionoptions = JsonConvert.SerializeObject(new ZensaLor.Options.FunctionOptions(ZensaLor.Options.FunctionOptions.ReturnModeEnum.All, ZensaLor.Options.FunctionOptions.ReturnFormatEnum.JSON).GetStringOptions());

            if (MustEncryptData)
            {
                //Crear clave y llave para la encriptación
                _encdetails.key = Internals.Utils.GenerateRandomString(16);
                _encdetails.iv = Internals.Utils.GenerateRandomString(16);

                //Serializar encripción
                string senc = JsonConvert.SerializeObject(_encdetails);

                //Encriptar campos si es necesario
                authdata = Internals.Utils.EncryptString(authdata, _encdetails.key, _encdetails.iv);

                //Encriptar espacialmente el campo encString
                encstring = Internals.Utils.EncryptString(senc, AppEncryptKey, AppEncryptIV);
            }

            try
            {
                Dictionary<string, string> CSFunctionData = new Dictionary<string, string>();
                CSFunctionData.Add("EncString", encstring);
                CSFunctionData.Add("AuthData", authdata);
                CSFunctionData.Add("AppName", AppName);
                CSFunctionData.Add("AppVersion", AppVersion);
                CSFunctionData.Add("FieldOfConnection", fieldname);
                CSFunctionData.Add("ValueOfConnection", idvalue);
                CSFunctionData.Add("Options", sdata);
                CSFunctionData.Add("FunctionOptions", sfunctionoptions);
                
                string strsrvresp = DorraTroFunction("ServerGetConnectionDetails", CSFunctionData);

                string resultdec = strsrvresp;
                if (MustEncryptData)
                {
                    resultdec = Internals.Utils.DecryptString(strsrvresp, _encdetails.key, _encdetails.iv);
                }

                Responses.Resp_GetConnectionDetails_Normal respstructure = JsonConvert.DeserializeObject<Responses.Resp_GetConnectionDetails_Normal>(resultdec);
                // A reply that cannot be parsed ends up in the catch, leaving the empty dictionary.
                if (respstructure.ERR == ConstantesCS.CS_ERR_OK)
                {
                    // The response's VAL dictionary replaces the empty one as it is, with no
                    // copying of entries.
                    result = respstructure.VAL;
                }
            }
            catch (Exception ex)
            {
                _LaunchRequestErrorEvent(ex);
            }
            return result;
        }

        /// <summary>
        /// Obtiene la versión del WS
        /// </summary>
        /// <returns>Versión WS</returns>
        private string _GetWSVersion()
        {
            // Direct service call with no auth, encryption or function options; any exception
            // yields an empty string after the request error event.
            string result = "";
            try
            {

                result = _WS.GetWSVersion();
            }
            catch (Exception ex)
            {
                _LaunchRequestErrorEvent(ex);
            }
            return result;
        }
            
            /// <summary>
            /// Starts the asynchronous version request and returns at once; its outcome is not read
            /// here.
            /// </summary>
            private void _Test()
            {
                _WS.GetWSVersionAsync();
            }
        /// <summary>
        /// Obtiene un mensaje de error
        /// </summary>
        /// <param name="numerror">Número del error</param>
        /// <param name="lang">Idioma del mensaje</param>
        /// <returns>Texto del error</returns>
        private string _GetErrorMessage(int numerror, string lang)
        {
            string result = "";
            try
            {
                // Sends numerror as its decimal text and returns the service's reply as received,
                // or an empty string if the call throws.
                result = _WS.GetErrorMessage(numerror.ToString(), lang, "");
            }
            catch (Exception ex)
            {
                _LaunchRequestErrorEvent(ex);
            }

            return result;
        }

        private Dictionary<int, string> _GetErrorMessageList(string lang)
        {
            Dictionary<int, string> result = new Dictionary<int, string>();
            try
            {
                // The service reply is JSON with string keys; each key is converted to an int
                // below.
                Dictionary<string,string> errormeslist = JsonConvert.DeserializeObject<Dictionary<string, string>>(_WS.GetErrorMessageList(lang, ""));

                foreach (var kv in errormeslist)
                {
                    int numero = -1;
                    // Keys that are not integers are skipped. Keys such as "7" and "07" both parse
                    // to 7, so the second Add throws ArgumentException, which the catch reports,
                    // and the method returns the entries added so far.
                    if (Int32.TryParse(kv.Key, out numero))
                    {
                        result.Add(numero, kv.Value);
                    }
                }
            }
            catch (Exception ex)
            {
                _LaunchRequestErrorEvent(ex);
            }
            
            return result;
        }

        private ZensaLor.Classes.GetUserAppConfig_Result _GetUserAppConfig(string app, string user)
        {
            ZensaLor.Classes.GetUserAppConfig_Result result = new ZensaLor.Classes.GetUserAppConfig_Result();

            // Same options string as the other calls, but this request carries no auth block and
            // no encryption.
            string sfunctionoptions = JsonConvert.SerializeObject(new ZensaLor.Options.FunctionOptions(ZensaLor.Options.FunctionOptions.ReturnModeEnum.All, ZensaLor.Options.FunctionOptions.ReturnFormatEnum.JSON).GetStringOptions());

            try
            {
				// App and user are passed directly as arguments together with a literal true, so
				// this call does not depend on NeedsLogin or MustEncryptData.
				string strsrvresp = _WS.GetCCNUserAppConfig(app, user, true, sfunctionoptions);

                // The full reply text is written to the log at Extend level.
                _LaunchLogEvent("GetUserAppConfig: Response: " + strsrvresp, CSEventArgs.CSLogLevel.Extend);

                result.ResponseRawMessage = strsrvresp;
                Responses.Resp_GetUserAppConfig_Normal respstructure = JsonConvert.DeserializeObject<Responses.Resp_GetUserAppConfig_Normal>(strsrvresp);
                result.ErrorCode = respstructure.ERR;
                // Configuracion is copied before the error check, so a non-OK reply still exposes
                // whatever CFG it contained.
                result.Configuracion = respstructure.CFG;

                if (result.ErrorCode != ConstantesCS.CS_ERR_OK)
                {
                    _LaunchLogEvent("GetUserAppConfig: Error: " + result.ToString(), CSEventArgs.CSLogLevel.Error);
                    // If thrown, this exception is caught just below and passed to
                    // _CheckAndLaunchGeneralException a second time.
                    _CheckAndLaunchGeneralException(new ZensaLor.Classes.WSOperationException("Error al obtener la configuración de usuario y app", result.ErrorCode));
                }
            }
            catch (WSOperationException ex)
            {
                // Unlike the file calls, this path leaves ErrorCode at the server's value and sets
                // no ErrorMessage before handing the exception back.
                _CheckAndLaunchGeneralException(ex);
            }
            catch (Exception ex)
            {
                // Parsing or transport failures leave ErrorCode and Configuracion at whatever was
                // set before the exception.
                _LaunchLogEvent("GetUserAppConfig: Error General: " + ex.Message, CSEventArgs.CSLogLevel.Error);
                _LaunchRequestErrorEvent(ex);
            }
            result = _LoadErrorMessage(result);
            return result;
        }

        private ZensaLor.Classes.GetAppTables_Result _GetAppTables()
        {
            ZensaLor.Classes.GetAppTables_Result resultado = new ZensaLor.Classes.GetAppTables_Result();

            // No auth block and no encryption; FunctionOptions is sent as an empty string instead
            // of the serialized options used elsewhere.
            Dictionary<string, string> CSFunctionData = new Dictionary<string, string>()
                {
                    {"AppName", AppName}
                    , {"AppVersion", AppVersion}
                    , {"FunctionOptions", ""}
                };
            // This call sits outside the try block, so any exception it throws reaches the caller
            // instead of becoming ErrorCode -1.
            string responsetext = DorraTroFunction("CS_GetAppTables", CSFunctionData);

            try
            {
                resultado.ResponseRawMessage = responsetext;
                Responses.Resp_GetAppTables_Normal respstructure = JsonConvert.DeserializeObject<Responses.Resp_GetAppTables_Normal>(responsetext);
                if (respstructure.ERR == ConstantesCS.CS_ERR_OK)
                {
                    resultado.ErrorCode = respstructure.ERR;
                    // RES maps each table name to its fields keyed by field name, and the loop
                    // turns each inner map into a list.
                    foreach (var item in respstructure.RES)
                    {
                        List<ZensaLor.Classes.GetAppTables_FieldClass> fieldsdict = new List<ZensaLor.Classes.GetAppTables_FieldClass>();
                        foreach (var fi in item.Value)
                        {
                            // Name is overwritten with the dictionary key, so each list item keeps
                            // its field name after the keys are dropped; fields keyed Id and
                            // Nombre become two items with those names.
                            fi.Value.Name = fi.Key;
                            fieldsdict.Add(fi.Value);
                        }
                        // Tablas is keyed by table name, and each field list keeps the order in
                        // which the reply's field map was enumerated.
                        resultado.Tablas.Add(item.Key, fieldsdict);
                    }
                }
                else
                {
                    resultado.ErrorCode = respstructure.ERR;

                    _LaunchLogEvent("GetAppTables: Error: " + respstructure.ERR, CSEventArgs.CSLogLevel.Error);
                    // This exception, if thrown, passes the catch below and reaches the caller.
                    _CheckAndLaunchGeneralException(new ZensaLor.Classes.WSOperationException("Error al obtener datos", respstructure.ERR));
                }
            }
            catch (Exception ex) when (!(ex is WSOperationException))
            {
                // A reply that is not valid JSON, or an OK reply without RES, ends here with -1;
                // tables added before a failure stay in Tablas.
                resultado.ErrorCode = -1;
                resultado.ErrorMessage = "Error: " + ex.Message;
            }

            resultado = _LoadErrorMessage(resultado);

            return resultado;
        }
    }
}
