/*
 * Wraps remote table-metadata and update-service functions for TSyncCloud. Each private method
 * builds a parameter dictionary, sends it through DorraTroFunction under a named remote function,
 * deserializes the JSON reply with Newtonsoft.Json, and copies fields into a result object when
 * ERR equals CS_ERR_OK. Update files move in 512 KB parts: uploads send base64 chunks and carry
 * the server-issued file ID from one call to the next, while downloads request numbered parts
 * until the reported size is covered. Both raise start, progress and finish events around the
 * transfer. Failures are logged, passed to _CheckAndLaunchGeneralException, and recorded on the
 * result as an error code or as global error text. The five update-service methods clear the
 * shared _Token field before calling the service.
 */
using System;
using System.Collections.Generic;
using System.IO;
using SoldeDor.Responses;
using Newtonsoft.Json;
using CSClasses = ZensaLor.Classes;
using CSEvents = ZensaLor.CSEventArgs;

namespace SoldeDor
{
    // Update tables

    public partial class TSyncCloud : System.ComponentModel.Component, ICloneable
    {

        /// <summary>
        /// Get info about this table and ts fields
        /// </summary>
        /// <param name="tablename"></param>
        /// <returns></returns>
        private CSClasses.GetAppTableDef_Result _GetAppTableDef(string tablename)
        {

            var res = new CSClasses.GetAppTableDef_Result();

            // FunctionOptions is sent as an empty string here, while the update-service methods
            // send serialized FieldValue options.
            var CSFunctionData = new Dictionary<string, string>
            {
                {"AppName", AppName},
                {"AppVersion", AppVersion},
                {"TableName", tablename },
                {"FunctionOptions", "" }
            };

            // The call sits outside the try, so any exception it raises goes straight to the
            // caller rather than becoming ErrorCode -1.
            string rawresponse = DorraTroFunction("CS_GetAppTableDef", CSFunctionData);

            try
            {
                // The raw text is stored before parsing, so it is still on the result when
                // deserialization fails and the catch below sets ErrorCode -1.
                res.ResponseRawMessage = rawresponse;

                var r = JsonConvert.DeserializeObject<Resp_GetAppTableDef_Normal>(rawresponse);

                if (r.ERR == CSClasses.ConstantesCS.CS_ERR_OK)
                {
                    res.ErrorCode = r.ERR;

                    // Read server response
                    res.Campos = new List<CSClasses.GetAppTables_FieldClass>();
                    // RES maps each field name to its definition. The loop copies the key into
                    // Name so every list entry carries its own name, in the dictionary's
                    // enumeration order.
                    foreach (var kp in r.RES)
                    {
                        kp.Value.Name = kp.Key;
                        res.Campos.Add(kp.Value);
                    }
                }
                else
                {
                    // The server's error code is kept unchanged before logging and raising.
                    res.ErrorCode = r.ERR;

                    _LaunchLogEvent("GetAppTableDef: Error: " + r.ERR, CSEvents.CSLogLevel.Error);
                    // Logs first, then hands the error to the general exception handler; if that
                    // throws, the exception passes the catch below and reaches the caller.
                    _CheckAndLaunchGeneralException(new CSClasses.WSOperationException("Error al obtener datos", r.ERR));
                }

            }
            catch (Exception exc) when (!(exc is CSClasses.WSOperationException))
            {
                // Reached for parse failures such as malformed JSON. A WSOperationException is
                // excluded by the filter and propagates to the caller.
                res.ErrorCode = -1;
                res.ErrorMessage = "Error: " + exc.Message;
            }

            // The result is passed through _LoadErrorMessage, and its returned object, not the
            // original reference, is what the caller receives.
            res = _LoadErrorMessage(res);
            return res;
        }

        /// <summary>
        /// Get table list from the database
        /// </summary>
        /// <returns></returns>
        private CSClasses.GetAppTablesListOnly_Result _GetAppTablesOnly()
        {

            var res = new CSClasses.GetAppTablesListOnly_Result();

            var CSFunctionData = new Dictionary<string, string>
            {
                { "AppName", AppName },
                { "AppVersion", AppVersion },
                { "FunctionOptions", "" }
            };

            // As in _GetAppTableDef, this call is outside the try, so its exceptions reach the
            // caller directly.
            string rawresponse = DorraTroFunction("CS_GetAppTablesOnly", CSFunctionData);

            try
            {
                res.ResponseRawMessage = rawresponse;

                // Save data locally in a class
                var r = JsonConvert.DeserializeObject<Resp_GetAppTablesOnly_Normal>(rawresponse);

                if (r.ERR == CSClasses.ConstantesCS.CS_ERR_OK)
                {
                    res.ErrorCode = r.ERR;
                    // Tablas takes the server's RES value directly, with no copying or filtering.
                    res.Tablas = r.RES;
                }
                else
                {
                    res.ErrorCode = r.ERR;

                    _LaunchLogEvent("GetAppTablesOnly: Error: " + r.ERR, CSEvents.CSLogLevel.Error);
                    _CheckAndLaunchGeneralException(new CSClasses.WSOperationException("Error al obtener datos", r.ERR));
                }

            }
            catch (Exception exc) when (!(exc is CSClasses.WSOperationException))
            {
                res.ErrorCode = -1;
                res.ErrorMessage = "Error: " + exc.Message;
            }

            // Both the success and the error path end here, so the error-message step runs after
            // every parsed reply.
            res = _LoadErrorMessage(res);
            return res;
        }

        // Update App

        private CSClasses.UploadFile_Result _UploadAppUpdate(Stream stFichero, string AppID, string ModuleID, Version version, UpdatesFileTypesEnum filetype, string FileExtension, bool IsBetaUpdate, string updateinfo, string changelog, string description, object tag)
        {

            // Logged at Debug level once per upload, before any part is prepared.
            _LaunchLogEvent("UploadAppUpdate", CSEvents.CSLogLevel.Debug);

            var res = new CSClasses.UploadFile_Result();
            var data = new Dictionary<string, object>();
            // Clears the shared _Token before the part loop. The other update-service methods
            // below do the same.
            _Token = "";

            var options = new ZensaLor.Options.FunctionOptions(ZensaLor.Options.FunctionOptions.ReturnModeEnum.FieldValue);
            // The options are serialized once to a JSON string and reused unchanged for every
            // part.
            var opcionesstring = JsonConvert.SerializeObject(options.GetStringOptions());

            try
            {
                Int64 sizeOfPart = 512 * 1024; // 512kB

                // Example: a 1,200,000-byte stream gives 1,200,000 / 524,288 ≈ 2.29, rounded up to
                // 3 parts. An empty stream gives 0 parts, so the loop never runs and no request is
                // sent, and only the start and finish events fire.
                var numberofparts = Convert.ToInt32(Math.Ceiling(stFichero.Length / (double)sizeOfPart));

                // data is serialized into the OtherJSONData string of every part. WSFileID starts
                // empty so that the first part carries no file ID yet.
                data.Add("WSFileID", "");
                data.Add("WSFilePart", 0);
                data.Add("WSTotalFileParts", 0);
                data.Add("ChangeLog", changelog);
                data.Add("Description", description);
                data.Add("UpdateInfo", updateinfo);
                data.Add("Extension", FileExtension);
                // Only Comprimido files are tagged "ZIP"; every other file type sends an empty
                // string.
                data.Add("UpdateFileType", (filetype == UpdatesFileTypesEnum.Comprimido ? "ZIP" : ""));
                // Replaces the 0 placeholder with the real part count before any part is sent.
                data["WSTotalFileParts"] = numberofparts;

                // The start event passes -1 for values not yet known, such as the bytes in the
                // current part and the stream position.
                OnCSFileUploadStart(this, new CSEvents.CSFileTransferProgressArguments("UPDATE " + AppID + (string.IsNullOrEmpty(ModuleID) ? "" : " - " + ModuleID), "", 0, sizeOfPart, -1L, stFichero.Length, -1L, tag));

                for (int i = 0; i < numberofparts; i++)
                {
                    // The buffer holds a full part or the bytes left, counted from the start of
                    // the stream. In the 1,200,000-byte example the third buffer is 1,200,000 − 2
                    // × 524,288 = 151,424 bytes. Because sizes come from Length, the stream is
                    // expected to begin at position 0.
                    byte[] bufferFichero = new byte[Math.Min(sizeOfPart, stFichero.Length - sizeOfPart * i)];
                    stFichero.Read(bufferFichero, 0, bufferFichero.Length);

                    // Part numbers sent to the server are 1-based, while i is 0-based.
                    data["WSFilePart"] = (i + 1);

                    var strdata = JsonConvert.SerializeObject(data);

                    _LaunchLogEvent("UploadAppUpdate: Call WS", CSEvents.CSLogLevel.DebugVerbose);
                    _LaunchLogEvent("UploadAppUpdate: AppID: " + AppID, CSEvents.CSLogLevel.DebugVerbose);
                    _LaunchLogEvent("UploadAppUpdate: ModuleID: " + ModuleID, CSEvents.CSLogLevel.DebugVerbose);
                    // Version.ToString(4) throws ArgumentException when the version lacks build or
                    // revision components. Here that exception lands in the general catch below.
                    _LaunchLogEvent("UploadAppUpdate: Version: " + version.ToString(4), CSEvents.CSLogLevel.DebugVerbose);
                    _LaunchLogEvent("UploadAppUpdate: DataEnc: " + strdata, CSEvents.CSLogLevel.DebugVerbose);
                    _LaunchLogEvent("UploadAppUpdate: FunctionOptionsEnc: " + opcionesstring, CSEvents.CSLogLevel.DebugVerbose);

                    // The progress event fires before the part is sent. It passes the 0-based
                    // index i and the stream position after the read.
                    OnCSFileUploadProgress(this, new CSEvents.CSFileTransferProgressArguments("UPDATE " + AppID + (string.IsNullOrEmpty(ModuleID) ? "" : " - " + ModuleID), "", i, sizeOfPart, bufferFichero.Length, stFichero.Length, stFichero.Position, tag));

                    var CSFunctionData = new Dictionary<string, object>
                    {
                        { "App", AppID },
                        { "Module", ModuleID },
                        { "FileData", Convert.ToBase64String(bufferFichero) },
                        { "LocalVersion", version.ToString(4) },
                        { "IsBetaUpdate", IsBetaUpdate },
                        { "OtherJSONData", strdata },
                        { "FunctionOptions", opcionesstring }
                    };

                    // This call is outside the inner try. Its exceptions skip the per-part
                    // handling and reach the outer catches, which leave Close below unreached.
                    string rawresponse = DorraTroFunction("UPD_UploadAppModuleUpdate", CSFunctionData);

                    try
                    {
                        res.ResponseRawMessage = rawresponse;

                        var r = JsonConvert.DeserializeObject<Resp_UploadFile_Normal>(rawresponse);

                        if (r.ERR == CSClasses.ConstantesCS.CS_ERR_OK)
                        {

                            // The server's FileID is written back into data, so the next part's
                            // OtherJSONData names the same file.
                            data["WSFileID"] = r.RES.FileID;

                            // Result fields are filled only when the server reports Finished.
                            // After earlier parts the result holds only ResponseRawMessage.
                            if (r.RES.Finished)
                            {
                                res.ErrorCode = r.ERR;
                                res.FileID = r.RES.FileID;
                                res.Finished = r.RES.Finished;
                                res.SHA = r.RES.SHA;
                                // Save details come from the first SAVERESULT entry only. LSD and
                                // RegFileID are also set only when that list is non-empty.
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
                            // If _CheckAndLaunchGeneralException throws, the assignments below are
                            // skipped and the outer WSOperationException catch sets ErrorCode -1
                            // instead.
                            _LaunchLogEvent("UploadAppUpdate: Error: " + r.ERR, CSEvents.CSLogLevel.Error);
                            _CheckAndLaunchGeneralException(new CSClasses.WSOperationException("Error al obtener datos", r.ERR));
                            res.ErrorCode = r.ERR;
                            res.FileID = "";
                            res.Finished = false;
                            res.SHA = "";
                            // On an error reply, ERRSAVE is still read from RES. The break then
                            // stops any further parts from being sent.
                            res.ErrorSave = r.RES.ERRSAVE;

                            break;
                        }

                    }
                    catch (Exception exc) when (!(exc is CSClasses.WSOperationException))
                    {
                        // A parse failure on any part ends the upload. A WSOperationException
                        // passes this filter and is handled by the outer catch.
                        res.ErrorCode = -1;
                        res.ErrorMessage = "Error: " + exc.Message;
                        break;
                    }

                }

                // Fires even when the loop ended early, and it reports the full stream length as
                // transferred.
                OnCSFileUploadFinish(this, new CSEvents.CSFileTransferProgressArguments("UPDATE " + AppID + (string.IsNullOrEmpty(ModuleID) ? "" : " - " + ModuleID), "", numberofparts, sizeOfPart, stFichero.Length, stFichero.Length, stFichero.Length, tag));

                // The caller's stream is closed only on this path; neither catch below closes it.
                stFichero.Close();
            }
            catch (CSClasses.WSOperationException exc)
            {
                // Catches exceptions raised by _CheckAndLaunchGeneralException inside the loop,
                // then hands the same exception to it a second time.
                res.ErrorCode = -1;
                res.ErrorMessage = "Error: " + exc.Message;

                _CheckAndLaunchGeneralException(exc);
            }
            catch (Exception exc)
            {
                // Covers stream reads, transport errors and version formatting. Only the message
                // is recorded, so ErrorCode keeps whatever value it held.
                res.ErrorMessage = "Error general: " + exc.Message;
                _LaunchLogEvent("UploadFile: Error General: " + exc.Message, CSEvents.CSLogLevel.Error);

                _LaunchRequestErrorEvent(exc);
            }

            res = _LoadErrorMessage(res);
            return res;
        }

        /// <summary>
        /// Downloads one update file into stDestino by requesting numbered parts of sizeOfPart
        /// bytes and appending each decoded chunk at the stream's current position. The server's
        /// reported total Size decides when to stop. Unlike the upload, the destination stream is
        /// left open for the caller.
        /// </summary>
        private CSClasses.DownloadFile_Result _DownloadAppUpdate(Stream stDestino, string AppID, string ModuleID, Version ExactVersion, bool IsBetaUpdate, object tag)
        {

            _LaunchLogEvent("DownloadLastAppUpdate", CSEvents.CSLogLevel.Debug);

            var res = new CSClasses.DownloadFile_Result();
            string opcionesstring = "";
            // Clears the shared _Token before the part loop, as the upload does.
            _Token = "";

            Int64 sizeOfPart = 512 * 1024; // 512kB

            // Opciones en JSON
            var options = new ZensaLor.Options.FunctionOptions(ZensaLor.Options.FunctionOptions.ReturnModeEnum.FieldValue);
            // Serialized once and sent unchanged with every part request.
            opcionesstring = JsonConvert.SerializeObject(options.GetStringOptions());

            try
            {
                // Bucle para bajar el archivo entero
                var dataobject = new Dictionary<string, object>
                {
                    { "WSFilePart", 0 },
                    { "WSSizeOfPart", sizeOfPart }
                };

                var endofdownload = false;
                // numparts is 1-based and names the next part to request. The size check below
                // also uses it.
                int numparts = 1;

                // The total size is unknown until the first reply, so the start event passes -1
                // for it.
                OnCSFileDownloadStart(this, new CSEvents.CSFileTransferProgressArguments(AppID + (string.IsNullOrEmpty(ModuleID) ? "" : " - " + ModuleID), "", 0, sizeOfPart, -1L, -1L, -1L, tag));

                Int64 filesize = 0;

                while (!endofdownload)
                {
                    // Each request carries the current part number and WSSizeOfPart inside
                    // OtherJSONData.
                    dataobject["WSFilePart"] = numparts;
                    var strdata = JsonConvert.SerializeObject(dataobject);

                    _LaunchLogEvent("DownloadLastAppUpdate: Call WS", CSEvents.CSLogLevel.DebugVerbose);
                    _LaunchLogEvent("DownloadLastAppUpdate: AppName: " + AppName, CSEvents.CSLogLevel.DebugVerbose);
                    _LaunchLogEvent("DownloadLastAppUpdate: AppVersion: " + AppVersion, CSEvents.CSLogLevel.DebugVerbose);
                    _LaunchLogEvent("DownloadLastAppUpdate: DataEnc: " + strdata, CSEvents.CSLogLevel.DebugVerbose);
                    _LaunchLogEvent("DownloadLastAppUpdate: FunctionOptionsEnc: " + opcionesstring, CSEvents.CSLogLevel.DebugVerbose);

                    var CSFunctionData = new Dictionary<string, object>
                    {
                        { "App", AppID },
                        { "Module", ModuleID },
                        { "ExactVersion", ExactVersion.ToString(4) },
                        { "IsBetaUpdate", IsBetaUpdate },
                        { "OtherJSONData", strdata },
                        { "FunctionOptions", opcionesstring }
                    };

                    // Outside the inner try, so transport exceptions go to the outer catches and
                    // end the download.
                    string rawresponse = DorraTroFunction("UPD_DownloadAppModuleUpdate", CSFunctionData);

                    try
                    {
                        res.ResponseRawMessage = rawresponse;

                        Resp_DownloadFile_Normal r = JsonConvert.DeserializeObject<Resp_DownloadFile_Normal>(rawresponse);

                        if (r.ERR == CSClasses.ConstantesCS.CS_ERR_OK)
                        {
                            // Decoded bytes are written immediately. If a later part fails, the
                            // parts already received stay in stDestino.
                            var fileBytes = Convert.FromBase64String(r.RES.FileData);
                            stDestino.Write(fileBytes, 0, fileBytes.Length);
                            // filesize keeps the last reported total for the finish event.
                            filesize = r.RES.Size;

                            OnCSFileDownloadProgress(this, new CSEvents.CSFileTransferProgressArguments(AppID + (string.IsNullOrEmpty(ModuleID) ? "" : " - " + ModuleID), "", numparts, sizeOfPart, fileBytes.Length, r.RES.Size, stDestino.Position, tag));

                            // Stops once the parts requested so far cover the reported size.
                            // Example: a Size of 1,200,000 continues after part 1 (524,288) and
                            // part 2 (1,048,576), and stops after part 3 (1,572,864). A Size of 0
                            // stops after the first part.
                            if (r.RES.Size <= (sizeOfPart * numparts))
                            {
                                endofdownload = true;
                                // Result metadata comes from the final reply only, not from
                                // earlier parts.
                                res.ErrorCode = r.ERR;
                                res.Mime = r.RES.Mime;
                                res.Name = r.RES.Name;
                                res.Size = r.RES.Size;
                                res.SHA = r.RES.SHA;
                            }
                            numparts += 1;
                        }
                        else
                        {
                            // Both the flag and the break end the loop. The break also skips the
                            // numparts increment.
                            endofdownload = true;
                            _LaunchLogEvent("DownloadLastAppUpdate: Error: " + r.ERR, CSEvents.CSLogLevel.Error);
                            _CheckAndLaunchGeneralException(new CSClasses.WSOperationException("Error al descargar la actualizacion", r.ERR));
                            res.ErrorCode = r.ERR;

                            break;
                        }


                    }
                    catch (Exception exc) when (!(exc is CSClasses.WSOperationException))
                    {
                        // Any parse or base64 decoding failure ends the loop with ErrorCode -1.
                        // Bytes already written remain in the stream.
                        res.ErrorCode = -1;
                        res.ErrorMessage = "Error: " + exc.Message;
                        break;
                    }


                }

                // The finish event passes 0 as the part index. filesize is 0 if no part succeeded.
                OnCSFileDownloadFinish(this, new CSEvents.CSFileTransferProgressArguments(AppID + (string.IsNullOrEmpty(ModuleID) ? "" : " - " + ModuleID), "", 0, sizeOfPart, -1L, filesize, filesize, tag));
            }
            catch (CSClasses.WSOperationException exc)
            {
                // Reached when _CheckAndLaunchGeneralException throws inside the loop; the
                // exception is handed to it a second time.
                res.ErrorCode = -1;
                res.ErrorMessage = "Error: " + exc.Message;
                _CheckAndLaunchGeneralException(exc);
            }
            catch (Exception exc)
            {
                // ErrorCode is not changed here; only the message is recorded and the
                // request-error event raised.
                res.ErrorMessage = "Error general: " + exc.Message;
                _LaunchLogEvent("DownloadLastAppUpdate: Error General: " + exc.Message, CSEvents.CSLogLevel.Error);

                _LaunchRequestErrorEvent(exc);
            }

            res = _LoadErrorMessage(res);
            return res;
        }

        /// <summary>
        /// Get modules and their last version
        /// </summary>
        /// <param name="App"></param>
        /// <param name="version"></param>
        /// <param name="getbetas"></param>
        /// <returns></returns>
        private CSClasses.GetAllAppModules_Updates_Result _GetAllAppModules(string App, Version version, bool getbetas)
        {
            _LaunchLogEvent("GetAllAppModules", CSEvents.CSLogLevel.Debug);

            var res = new CSClasses.GetAllAppModules_Updates_Result();
            string opcionesstring = "";
            // Clears the shared _Token before the call.
            _Token = "";

            // Opciones en JSON
            var options = new ZensaLor.Options.FunctionOptions(ZensaLor.Options.FunctionOptions.ReturnModeEnum.FieldValue);
            opcionesstring = JsonConvert.SerializeObject(options.GetStringOptions());

            try
            {
                _LaunchLogEvent("GetAllAppModules: Call WS", CSEvents.CSLogLevel.DebugVerbose);
                _LaunchLogEvent("GetAllAppModules: AppName: " + AppName, CSEvents.CSLogLevel.DebugVerbose);
                _LaunchLogEvent("GetAllAppModules: AppVersion: " + AppVersion, CSEvents.CSLogLevel.DebugVerbose);
                _LaunchLogEvent("GetAllAppModules: FunctionOptionsEnc: " + opcionesstring, CSEvents.CSLogLevel.DebugVerbose);

                // LocalVersion uses ToString(4), which throws ArgumentException for a version
                // without build or revision components. The general catch below reports that
                // exception.
                var CSFunctionData = new Dictionary<string, object>
                {
                        { "App", App },
                        { "LocalVersion", version.ToString(4) },
                        { "GetBetaUpdates", getbetas },
                        { "OtherJSONData", "" },
                        { "FunctionOptions", opcionesstring }
                };

                // Here the call is inside the try, so transport exceptions are caught and reported
                // through GlobalErrMessage instead of reaching the caller.
                string rawresponse = DorraTroFunction("UPD_GetAllAppModules", CSFunctionData);
                res.ResponseRawMessage = rawresponse;

                _LaunchLogEvent("GetAllAppModules: Response: " + rawresponse, CSEvents.CSLogLevel.DebugVerbose);

                // Save data locally in a class
                var r = JsonConvert.DeserializeObject<Resp_GetAllAppModules_Updates_Normal>(rawresponse);

                // ErrorCode is copied from the reply before the success check, so it holds the
                // server code in both branches.
                res.ErrorCode = r.ERR;

                if (r.ERR == CSClasses.ConstantesCS.CS_ERR_OK)
                {
                    // Modulos is keyed by the RES key. A repeated key makes Add throw, and the
                    // general catch reports that.
                    foreach (var item in r.RES)
                    {
                        // IsBetaUpdate arrives as a number: 0 maps to false, and any other value
                        // maps to true.
                        res.Modulos.Add(item.Key, new CSClasses.UpdateAppInfo_Record
                        {
                            ChangeLog = item.Value.ChangeLog,
                            Description = item.Value.Description,
                            IsBetaVersion = (item.Value.IsBetaUpdate == 0 ? false : true),
                            ReleaseDate = item.Value.ReleaseDate,
                            UpdateInfo = item.Value.UpdateInfo,
                            Version_Major = item.Value.Version_Major,
                            Version_Minor = item.Value.Version_Minor,
                            Version_Build = item.Value.Version_Build,
                            Version_Revision = item.Value.Version_Revision
                        });
                    }
                }
                else
                {
                    _LaunchLogEvent("GetAllAppModules: Error: " + r.ERR, CSEvents.CSLogLevel.Error);
                    _CheckAndLaunchGeneralException(new CSClasses.WSOperationException("Error al obtener los modulos de la app", r.ERR));
                }

            }
            catch (CSClasses.WSOperationException WSEx)
            {
                // This method does not call _LoadErrorMessage. Failures are reported through
                // GlobalErrStackTrace and GlobalErrMessage, while ErrorCode keeps the server code
                // or its initial value.
                res.GlobalErrStackTrace = WSEx.StackTrace;
                res.GlobalErrMessage = WSEx.Message;

                _CheckAndLaunchGeneralException(WSEx);
            }
            catch (Exception exc)
            {
                _LaunchLogEvent("GetAllAppModules: Error General: " + exc.Message, CSEvents.CSLogLevel.Error);
                _LaunchRequestErrorEvent(exc);

                // The stack trace and message of an unexpected exception are copied onto the
                // result after the log and request-error events.
                res.GlobalErrStackTrace = exc.StackTrace;
                res.GlobalErrMessage = exc.Message;
            }

            return res;
        }

        /// <summary>
        /// Return all App versions
        /// </summary>
        /// <param name="App"></param>
        /// <param name="getbetas"></param>
        /// <returns></returns>
        private CSClasses.GetAllVersions_Updates_Result _GetAllAppVersions(string App, bool getbetas)
        {
            _LaunchLogEvent("GetAllAppVersions", CSEvents.CSLogLevel.Debug);

            var res = new CSClasses.GetAllVersions_Updates_Result();
            string opcionesstring = "";
            // Clears the shared _Token before the call.
            _Token = "";

            // Opciones en JSON
            var options = new ZensaLor.Options.FunctionOptions(ZensaLor.Options.FunctionOptions.ReturnModeEnum.FieldValue);
            opcionesstring = JsonConvert.SerializeObject(options.GetStringOptions());

            try
            {
                _LaunchLogEvent("GetAllAppVersions: Call WS", CSEvents.CSLogLevel.DebugVerbose);
                _LaunchLogEvent("GetAllAppVersions: AppName: " + AppName, CSEvents.CSLogLevel.DebugVerbose);
                _LaunchLogEvent("GetAllAppVersions: AppVersion: " + AppVersion, CSEvents.CSLogLevel.DebugVerbose);
                _LaunchLogEvent("GetAllAppVersions: FunctionOptionsEnc: " + opcionesstring, CSEvents.CSLogLevel.DebugVerbose);

                // No version is sent: this call lists the app's versions, and getbetas tells the
                // server whether to include beta entries.
                var CSFunctionData = new Dictionary<string, object>
                {
                        { "App", App },
                        { "GetBetaUpdates", getbetas },
                        { "OtherJSONData", "" },
                        { "FunctionOptions", opcionesstring }
                };

                // Inside the try, so transport exceptions end up in GlobalErrMessage rather than
                // reaching the caller.
                string rawresponse = DorraTroFunction("UPD_GetAllAppVersions", CSFunctionData);
                res.ResponseRawMessage = rawresponse;

                _LaunchLogEvent("GetAllAppVersions: Response: " + rawresponse, CSEvents.CSLogLevel.DebugVerbose);

                // Save data locally in a class
                var r = JsonConvert.DeserializeObject<Resp_GetAllVersions_Updates_Normal>(rawresponse);

                // Set before the success check, so the server code is kept on both branches.
                res.ErrorCode = r.ERR;

                if (r.ERR == CSClasses.ConstantesCS.CS_ERR_OK)
                {
                    // Versiones takes RES as returned, without conversion or filtering.
                    res.Versiones = r.RES;
                }
                else
                {
                    _LaunchLogEvent("GetAllAppVersions: Error: " + r.ERR, CSEvents.CSLogLevel.Error);
                    _CheckAndLaunchGeneralException(new CSClasses.WSOperationException("Error al obtener los modulos de la app", r.ERR));
                }

            }
            catch (CSClasses.WSOperationException WSEx)
            {
                // As in _GetAllAppModules, errors are reported through the global error fields,
                // and there is no _LoadErrorMessage step.
                res.GlobalErrStackTrace = WSEx.StackTrace;
                res.GlobalErrMessage = WSEx.Message;
                _CheckAndLaunchGeneralException(WSEx);
            }
            catch (Exception exc)
            {
                _LaunchLogEvent("GetAllAppVersions: Error General: " + exc.Message, CSEvents.CSLogLevel.Error);
                _LaunchRequestErrorEvent(exc);

                res.GlobalErrStackTrace = exc.StackTrace;
                res.GlobalErrMessage = exc.Message;
            }

            return res;
        }

        /// <summary>
        /// Return all module versions
        /// </summary>
        /// <param name="App"></param>
        /// <param name="AppLocalVersion"></param>
        /// <param name="getbetas"></param>
        /// <returns></returns>
        private CSClasses.GetAllVersions_Updates_Result _GetAllAppModuleVersions(string App, string Module, Version AppLocalVersion, bool getbetas)
        {
            _LaunchLogEvent("GetAllAppModuleVersions", CSEvents.CSLogLevel.Debug);

            var res = new CSClasses.GetAllVersions_Updates_Result();
            string opcionesstring = "";
            // Clears the shared _Token before the call.
            _Token = "";

            // Opciones en JSON
            var options = new ZensaLor.Options.FunctionOptions(ZensaLor.Options.FunctionOptions.ReturnModeEnum.FieldValue);
            opcionesstring = JsonConvert.SerializeObject(options.GetStringOptions());

            try
            {
                _LaunchLogEvent("GetAllAppModuleVersions: Call WS", CSEvents.CSLogLevel.DebugVerbose);
                _LaunchLogEvent("GetAllAppModuleVersions: AppName: " + AppName, CSEvents.CSLogLevel.DebugVerbose);
                _LaunchLogEvent("GetAllAppModuleVersions: AppVersion: " + AppVersion, CSEvents.CSLogLevel.DebugVerbose);
                _LaunchLogEvent("GetAllAppModuleVersions: FunctionOptionsEnc: " + opcionesstring, CSEvents.CSLogLevel.DebugVerbose);

                var CSFunctionData = new Dictionary<string, object>
                {
                        { "App", App },
                        { "Module", Module },
                        { "AppLocalVersion", AppLocalVersion.ToString() },
                        { "GetBetaUpdates", getbetas },
                        { "OtherJSONData", "" },
                        { "FunctionOptions", opcionesstring }
                };

                // Inside the try; transport exceptions are reported through the global error
                // fields.
                string rawresponse = DorraTroFunction("UPD_GetAllAppModuleVersions", CSFunctionData);
                res.ResponseRawMessage = rawresponse;

                _LaunchLogEvent("GetAllAppModuleVersions: Response: " + rawresponse, CSEvents.CSLogLevel.DebugVerbose);

                // Save data locally in a class
                var r = JsonConvert.DeserializeObject<Resp_GetAllVersions_Updates_Normal>(rawresponse);

                // The server code is stored before the success check, on both branches.
                res.ErrorCode = r.ERR;

                if (r.ERR == CSClasses.ConstantesCS.CS_ERR_OK)
                {
                    // The reply shares its type with _GetAllAppVersions, and Versiones takes RES
                    // unchanged.
                    res.Versiones = r.RES;
                }
                else
                {
                    _LaunchLogEvent("GetAllAppModuleVersions: Error: " + r.ERR, CSEvents.CSLogLevel.Error);
                    _CheckAndLaunchGeneralException(new CSClasses.WSOperationException("Error al obtener los modulos de la app", r.ERR));
                }

            }
            catch (CSClasses.WSOperationException WSEx)
            {
                // On a WSOperationException the global error fields are filled before it is handed
                // to _CheckAndLaunchGeneralException again.
                res.GlobalErrStackTrace = WSEx.StackTrace;
                res.GlobalErrMessage = WSEx.Message;
                _CheckAndLaunchGeneralException(WSEx);
            }
            catch (Exception exc)
            {
                _LaunchLogEvent("GetAllAppModuleVersions: Error General: " + exc.Message, CSEvents.CSLogLevel.Error);
                _LaunchRequestErrorEvent(exc);

                // The stack trace and message of an unexpected exception are recorded after the
                // log and request-error events.
                res.GlobalErrStackTrace = exc.StackTrace;
                res.GlobalErrMessage = exc.Message;
            }

            return res;
        }

    }

}
