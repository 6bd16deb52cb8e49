/*
 * Wraps calls to the DorraTro web service and the plumbing the component needs around them. The
 * update lookups and the user-data lookup each build a parameter dictionary and send it through
 * DorraTroFunction. They then read the ERR code and RES payload of the JSON reply into a result
 * object, and report failures through the OnCSLog and OnRequestError events. The ThrowExceptions
 * flag decides whether those failures also reach the caller as exceptions. A chain of one-shot
 * timers runs a sync and, after AutoSyncSeconds, calls StartSyncSubProcess for the next round.
 * String helpers re-encode text between the platform default encoding, ISO-8859-1 and UTF-8, and a
 * SOAP extension buffers each request and response in memory between the proxy and the network
 * stream.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using System.Web.Services.Protocols;
using ZensaLor;
using ZensaLor.Classes;
using ZensaLor.CSEventArgs;
using ZensaLor.Options;
using SoldeDor.Responses;
using Newtonsoft.Json;
using System.Text;

#pragma warning disable 1591

namespace SoldeDor
{
    /// <summary>
    /// Herramienta en C# para establecer comunicación sincronizada desde cualquier aplicación nativa con la plataforma DorraTro.
    /// </summary>
    public partial class TSyncCloud : System.ComponentModel.Component, ICloneable
    {
        #region Eventos

        /// <summary>
        /// Delegado del evento OnRequestError que informará de cualquier error que se produzca en la comunicación con DorraTro.
        /// </summary>
        public delegate void DorraTroErrorHandler(object sender, CSErrorArguments e);
        /// <summary>
        /// Delegado del evento OnCSLog que informará de cualquier operación del componente que queramos registrar.
        /// </summary>
        public delegate void DorraTroLogHandler(object sender, CSLogArguments e);
        /// <summary>
        /// Delegado que informará del progreso de las transferencias de ficheros.
        /// </summary>
        public delegate void DorraTroFileTransferHandler(object sender, CSFileTransferProgressArguments e);
        #endregion

        #region Declaraciones Públicas
        #region Metodos de operación
        #region Operaciones internas

        /// <summary>
        /// Devuelve info de última Versión del Software Cliente
        /// </summary>
        /// <param name="App"></param>
        /// <param name="LocalVersion"></param>
        /// <param name="getbetas"></param>
        /// <returns></returns>
        private GetLastVersionInfo_Updates_Result _GetLastAppVersionInfo(string App, System.Version LocalVersion, bool getbetas)
        {
            _LaunchLogEvent("GetLastAppVersionInfo", CSLogLevel.Medium);
            // The result is created before the try, so every path, including the catches, returns
            // a populated object instead of null.
            GetLastVersionInfo_Updates_Result result = new GetLastVersionInfo_Updates_Result();
            string fo = "";
            _Token = "";
            // The function options are serialized to JSON text here, and that text is then stored
            // as a string value in the parameter dictionary, so it is JSON-encoded a second time
            // inside the request payload.
            fo = JsonConvert.SerializeObject(new FunctionOptions(FunctionOptions.ReturnFormatEnum.JSON, FunctionOptions.ReturnModeEnum.ByDefault).GetStringOptions());
            try
            {
                _LaunchLogEvent("GetLastAppVersionInfo: Call WS", CSLogLevel.Info);
                _LaunchLogEvent("GetLastAppVersionInfo: AppName: " + AppName, CSLogLevel.Info);
                _LaunchLogEvent("GetLastAppVersionInfo: AppVersion: " + AppVersion, CSLogLevel.Info);
                _LaunchLogEvent("GetLastAppVersionInfo: FunctionOptionsEnc: " + fo, CSLogLevel.Info);
                // A null local version is sent as "0.0" (Version(0,0).ToString()), and
                // OtherJSONData is always sent empty from this method.
                Dictionary<string, object> pars = new Dictionary<string, object>() { { "App", App }, { "LocalVersion", (LocalVersion ?? new System.Version(0, 0)).ToString() }, { "GetBetaUpdates", getbetas }, { "OtherJSONData", "" }, { "FunctionOptions", fo } };
                string info = DorraTroFunction("UPD_GetAppLastUpdateInfo", pars);
                result.ResponseRawMessage = info;
                _LaunchLogEvent("GetLastAppVersionInfo: Response: " + info, CSLogLevel.Info);
                // If the response is an empty string, deserialization yields null and reading
                // res.ERR throws, which lands in the general catch below.
                Resp_GetLastVersion_Updates_Normal res = JsonConvert.DeserializeObject<Resp_GetLastVersion_Updates_Normal>(info);
                // ErrorCode is copied before the check, so callers see the service's code in both
                // the OK and the error branch.
                result.ErrorCode = res.ERR;
                if (res.ERR == ConstantesCS.CS_ERR_OK)
                {
                    result.VersionInfo = res.RES;
                }
                else
                {
                    _LaunchLogEvent("GetLastAppVersionInfo: Error: " + res.ERR, CSLogLevel.Error);
                    // With ThrowExceptions set, this throw is caught by the WSOperationException
                    // handler below, which records the message and throws it again. With the flag
                    // off, the method returns a result that has the non-OK ErrorCode and no
                    // VersionInfo.
                    _CheckAndLaunchGeneralException(new WSOperationException("Error al obtener los modulos de la app", res.ERR));
                }
            }
            catch (WSOperationException wse)
            {
                result.GlobalErrStackTrace = wse.StackTrace;
                result.GlobalErrMessage = wse.Message;
                _CheckAndLaunchGeneralException(wse);
            }
            catch (Exception ex)
            {
                _LaunchLogEvent("GetLastAppVersionInfo: Error General: " + ex.Message, CSLogLevel.Error);
                // When ThrowExceptions is set, _LaunchRequestErrorEvent throws a DorraTroException
                // wrapping ex, so the two assignments below are skipped and the caller gets the
                // exception instead of this result.
                _LaunchRequestErrorEvent(ex);
                result.GlobalErrStackTrace = ex.StackTrace;
                result.GlobalErrMessage = ex.Message;
            }
            // With ThrowExceptions off, each failure ends here with ErrorCode or GlobalErrMessage
            // filled in rather than with an exception.
            return result;
        }
        /// <summary>
        /// Devuelve informacion de la última versión del Modulo
        /// </summary>
        /// <param name="App"></param>
        /// <param name="Module"></param>
        /// <param name="ModuleLocalVersion"></param>
        /// <param name="AppLocalVersion"></param>
        /// <param name="getbetas"></param>
        /// <returns></returns>
        private GetLastVersionInfo_Updates_Result _GetLastAppModuleVersionInfo(string App, string Module, System.Version ModuleLocalVersion, System.Version AppLocalVersion, bool getbetas)
        {
            // Follows the same flow as _GetLastAppVersionInfo, but for one module. It sends both
            // the module's and the app's local versions to UPD_GetAppModuleLastUpdateInfo, and the
            // reply is read with the same envelope type.
            _LaunchLogEvent("GetLastAppModuleVersionInfo", CSLogLevel.Medium);
            GetLastVersionInfo_Updates_Result result = new GetLastVersionInfo_Updates_Result();
            string fo = "";
            _Token = "";
            fo = JsonConvert.SerializeObject(new FunctionOptions(FunctionOptions.ReturnFormatEnum.JSON, FunctionOptions.ReturnModeEnum.ByDefault).GetStringOptions());
            try
            {
                _LaunchLogEvent("GetLastAppModuleVersionInfo: Call WS", CSLogLevel.Info);
                _LaunchLogEvent("GetLastAppModuleVersionInfo: AppName: " + AppName, CSLogLevel.Info);
                _LaunchLogEvent("GetLastAppModuleVersionInfo: AppVersion: " + AppVersion, CSLogLevel.Info);
                _LaunchLogEvent("GetLastAppModuleVersionInfo: FunctionOptionsEnc: " + fo, CSLogLevel.Info);
                // Each null version becomes "0.0" on its own: a null module version with app
                // version 2.1 sends LocalModuleVersion "0.0" and LocalAppVersion "2.1".
                Dictionary<string, object> pars = new Dictionary<string, object>() { { "App", App }, { "Module", Module }, { "LocalModuleVersion", (ModuleLocalVersion ?? new System.Version(0, 0)).ToString() }, { "LocalAppVersion", (AppLocalVersion ?? new System.Version(0, 0)).ToString() }, { "GetBetaUpdates", getbetas }, { "OtherJSONData", "" }, { "FunctionOptions", fo } };
                string info = DorraTroFunction("UPD_GetAppModuleLastUpdateInfo", pars);
                result.ResponseRawMessage = info;
                _LaunchLogEvent("GetLastAppModuleVersionInfo: Response: " + info, CSLogLevel.Info);
                Resp_GetLastVersion_Updates_Normal res = JsonConvert.DeserializeObject<Resp_GetLastVersion_Updates_Normal>(info);
                result.ErrorCode = res.ERR;
                if (res.ERR == ConstantesCS.CS_ERR_OK)
                {
                    result.VersionInfo = res.RES;
                }
                else
                {
                    _LaunchLogEvent("GetLastAppModuleVersionInfo: Error: " + res.ERR, CSLogLevel.Error);
                    _CheckAndLaunchGeneralException(new WSOperationException("Error al obtener los modulos de la app", res.ERR));
                }
            }
            catch (WSOperationException wse)
            {
                result.GlobalErrStackTrace = wse.StackTrace;
                result.GlobalErrMessage = wse.Message;
                _CheckAndLaunchGeneralException(wse);
            }
            catch (Exception ex)
            {
                _LaunchLogEvent("GetLastAppModuleVersionInfo: Error General: " + ex.Message, CSLogLevel.Error);
                // As in the app-level lookup, a thrown DorraTroException from this call skips
                // filling the GlobalErr fields.
                _LaunchRequestErrorEvent(ex);
                result.GlobalErrStackTrace = ex.StackTrace;
                result.GlobalErrMessage = ex.Message;
            }
            return result;
        }

        /// <summary>
        /// Valida certificado de WS
        /// </summary>
        /// <param name="obj"></param>
        /// <param name="cert"></param>
        /// <param name="chain"></param>
        /// <param name="polerrs"></param>
        /// <returns></returns>
        private bool _ValidateCSCertificate(object obj, X509Certificate cert, X509Chain chain, System.Net.Security.SslPolicyErrors polerrs)
        {
            // Matches the shape of a TLS certificate validation callback. A certificate passes
            // only when the TLS stack reported no policy errors at all, so a name mismatch or an
            // untrusted chain rejects the connection. The certificate and chain arguments are not
            // inspected beyond that.
            return polerrs == System.Net.Security.SslPolicyErrors.None;
        }
        #region Servicios de Usuario
        /// <summary>
        ///  Obtiene los datos de usuario.
        /// </summary>
        /// <param name="username">Nombre de usuario</param>
        /// <returns></returns>
        private GetUserData_Result _GetUserData(string username)
        {
            GetUserData_Result result = new GetUserData_Result();
            // Unlike the update lookups, FunctionOptions is sent empty here, and AppName and
            // AppVersion travel inside the parameters.
            Dictionary<string, string> param = new Dictionary<string, string>() { { "UserName", username }, { "AppName", AppName }, { "AppVersion", AppVersion }, { "FunctionOptions", "" } };
            // The call sits outside the try, so any exception it raises is not turned into
            // ErrorCode -1 by this method.
            string resp = DorraTroFunction("CS_GetUserDataDetails", param);
            try
            {
                result.ResponseRawMessage = resp;
                Resp_GetUserData_Normal res = JsonConvert.DeserializeObject<Resp_GetUserData_Normal>(resp);
                if (res.ERR == ConstantesCS.CS_ERR_OK)
                {
                    result.ErrorCode = res.ERR;
                    result.UserData = res.RES;
                }
                else
                {
                    result.ErrorCode = res.ERR;
                    _LaunchLogEvent("GetUserData: Error: " + res.ERR, CSLogLevel.Error);
                    // The when filter on the catch below lets this WSOperationException escape to
                    // the caller when ThrowExceptions is set, instead of turning it into -1.
                    _CheckAndLaunchGeneralException(new WSOperationException("Error al obtener datos", res.ERR));
                }
            }
            catch (Exception ex) when (!(ex is WSOperationException))
            {
                // -1 marks a local failure, such as an unreadable or empty response. Because it is
                // not positive, _LoadErrorMessage below leaves the message set here untouched.
                result.ErrorCode = -1;
                result.ErrorMessage = "Error: " + ex.Message;
            }
            // For positive service error codes, replaces ErrorMessage with the service's text when
            // GetErrorMessagesFromService is on.
            result = _LoadErrorMessage(result);
            return result;
        }
        #endregion
        #endregion
        #region Servicios de Operación

        /// <summary>
        /// Método principal para consumir webservices de dorratro
        /// </summary>
        /// <param name="functionname"></param>
        /// <param name="parametros"></param>
        /// <returns></returns>
        private string _DorraTroFunction(string functionname, Dictionary<string, object> parametros)
        {
            // The empty string is the failure value: when the call throws and ThrowExceptions is
            // off, the error is reported through OnRequestError and "" is returned.
            string result = "";
            try
            {
                // The payload is the function name, then "::", then the parameters as a JSON
                // object, e.g. "UPD_GetAppLastUpdateInfo::{\"App\":\"X\",...}". The name is also
                // passed on its own as the first argument.
                result = _WS.DorraTroFunction(functionname, functionname + "::" + Newtonsoft.Json.JsonConvert.SerializeObject(parametros));
            }
            catch (Exception err)
            {
                _LaunchRequestErrorEvent(err);
            }
            return result;
        }

        #endregion
        #region Sincronización entre almacenamientos
        /// <summary>
        /// Método que realiza la sincronización en función de los métodos de almacenamiento locales.
        /// </summary>
        public void _SyncBetweenLocalAndCloud()
        {
        }
        #endregion
        #region SubProcesos

        /// <summary>
        /// Proceso principal del subproceso de Sincronización
        /// </summary>
        private void _StartSyncSubProcess()
        {
            // Any pending timer is disposed before being replaced, so this field holds at most one
            // timer. The new timer fires once immediately (due time 0) and never repeats (period
            // Infinite).
            _TimerSincronizar?.Dispose();
            _TimerSincronizar = new System.Threading.Timer(_TimerSincronizarCallback, this, 0, Timeout.Infinite);
        }
        private void _TimerSincronizarCallback(object parametro)
        {
            // Runs on a thread-pool thread. The delay timer below is created only after the sync
            // returns, so rounds started by this chain do not overlap.
            SyncBetweenLocalAndCloud();
            _TimerStartSincro?.Dispose();
            // The one-shot delay is in milliseconds: AutoSyncSeconds = 30 gives 30000 ms before
            // StartSyncSubProcess is called.
            _TimerStartSincro = new System.Threading.Timer(_TimerStartSyncroTimerCallback, null, AutoSyncSeconds * 1000, Timeout.Infinite);
        }
        private void _TimerStartSyncroTimerCallback(object parametro)
        {
            // Hands control back to StartSyncSubProcess to begin the next round after the delay.
            StartSyncSubProcess();
        }
        #endregion
        #region Helpers
        #region Funciones de conversión de Strings

        /// <summary>
        /// Obtiene el objeto Encoding seleccionado por parámetro.
        /// </summary>
        /// <param name="modoencoding"></param>
        /// <returns></returns>
        private Encoding _GetEncodingByDataEncodingMode(ConstantesCS.DataEncodingEnum modoencoding)
        {
            // Encoding.Default is the fallback for any enum value without its own case. On .NET
            // Framework it is the system's ANSI code page, so the result can differ between
            // machines.
            Encoding encode = System.Text.Encoding.Default;
            switch (modoencoding)
            {
                default:
                    {
                        encode = System.Text.Encoding.Default;
                        break;
                    }
                case ConstantesCS.DataEncodingEnum.ASCII:
                    {
                        encode = System.Text.Encoding.ASCII;
                        break;
                    }
                case ConstantesCS.DataEncodingEnum.UNICODE:
                    {
                        encode = System.Text.Encoding.Unicode;
                        break;
                    }
                case ConstantesCS.DataEncodingEnum.UTF32:
                    {
                        encode = System.Text.Encoding.UTF32;
                        break;
                    }
                case ConstantesCS.DataEncodingEnum.UTF8:
                    {
                        encode = System.Text.Encoding.UTF8;
                        break;
                    }
                case ConstantesCS.DataEncodingEnum.ISO:
                    {
                        // ISO-8859-1 maps each byte 0–255 to the code point of the same value,
                        // which the conversion helpers below rely on.
                        encode = System.Text.Encoding.GetEncoding("iso-8859-1");
                        break;
                    }
            }
            return encode;
        }

        /// <summary>
        /// Convierte un string al encoding estandar.
        /// </summary>
        /// <param name="cadena"></param>
        /// <param name="modoencoding">Modo de encoding: ASCII, UTF8, UTF32, UNICODE</param>
        /// <returns></returns>
        private string _GetParsedStringToSave(string cadena, ConstantesCS.DataEncodingEnum modoencoding)
        {
            if (this.ConvertStringByEncodingInSave)
            {
                // The text's bytes in the default encoding are transcoded to ISO-8859-1 and
                // decoded back. Characters Latin-1 cannot hold become the encoder's replacement
                // '?', while "Ñ" survives unchanged.
                return _GetParsedString(cadena, System.Text.Encoding.Default, System.Text.Encoding.GetEncoding("iso-8859-1"), true);
            }
            else
            {
                return cadena;
            }
        }




        /// <summary>
        /// Convierte un string al encoding estandar.
        /// </summary>
        /// <param name="cadena"></param>
        /// <param name="modoencoding">Modo de encoding: ASCII, UTF8, UTF32, UNICODE</param>
        /// <returns></returns>
        private string _GetParsedStringToGet(string cadena, ConstantesCS.DataEncodingEnum modoencoding)
        {


            if (this.ConvertStringByEncodingInGet)
            {
                // Re-reads text whose UTF-8 bytes were decoded as ISO-8859-1: "Ã©" gives bytes C3
                // A9, which UTF-8 decodes to "é". convert_bytes is false because the Latin-1 bytes
                // already are the raw UTF-8 bytes.
                string res = _GetParsedString(cadena, System.Text.Encoding.GetEncoding("iso-8859-1"), System.Text.Encoding.UTF8, false);
                if ((!string.IsNullOrEmpty(res)))
                {
                    // Any sequence that came out as the replacement character followed by '?' is
                    // replaced with "Ñ".
                    res = res.Replace("�?", "Ñ");
                }
                return res;
            }
            else
            {
                return cadena;
            }
        }


        private string _GetParsedString(string cadena, System.Text.Encoding original_string_encoding, System.Text.Encoding output_string_encoding, bool convert_bytes)
        {
            string result = cadena;
            try
            {
                // A null cadena makes GetBytes throw, so the catch returns null unchanged. Any
                // other encoding failure also returns the input as it came in.
                byte[] ba = original_string_encoding.GetBytes(cadena);
                byte[] bae;
                if (convert_bytes)
                {
                    // With convert_bytes set, the bytes are transcoded into the output encoding
                    // first. Without it, the same bytes are simply reinterpreted by the output
                    // decoder.
                    bae = System.Text.Encoding.Convert(original_string_encoding, output_string_encoding, ba);
                }
                else
                {
                    bae = ba;
                }
                result = output_string_encoding.GetString(bae);
            }
            catch
            {
                result = cadena;
            }
            return result;
        }

        /// <summary>
        /// Convierte un string al encoding estandar.
        /// </summary>
        /// <param name="cadena"></param>
        /// <param name="modoencoding">Modo de encoding: ASCII, UTF8, UTF32, UNICODE</param>
        /// <returns></returns>
        private string _GetParsedStringOld(string cadena, ConstantesCS.DataEncodingEnum modoencoding)
        {
            string result = cadena;
            try
            {
                // Every mode starts from the ISO-8859-1 bytes of the input, and only the decoder
                // changes. With UTF8, "Ã±" (C3 B1) becomes "ñ", and with ISO the input comes back
                // unchanged. UNICODE and UTF32 read the bytes in groups of 2 or 4, so they yield
                // different characters.
                byte[] ba = System.Text.Encoding.GetEncoding("iso-8859-1").GetBytes(cadena);
                switch (modoencoding)
                {
                    default:
                        {
                            result = Encoding.Default.GetString(ba);
                            break;
                        }
                    case ConstantesCS.DataEncodingEnum.ASCII:
                        {
                            result = Encoding.ASCII.GetString(ba);
                            break;
                        }
                    case ConstantesCS.DataEncodingEnum.UNICODE:
                        {
                            result = Encoding.Unicode.GetString(ba);
                            break;
                        }
                    case ConstantesCS.DataEncodingEnum.UTF32:
                        {
                            result = Encoding.UTF32.GetString(ba);
                            break;
                        }
                    case ConstantesCS.DataEncodingEnum.UTF8:
                        {
                            result = Encoding.UTF8.GetString(ba);
                            break;
                        }
                    case ConstantesCS.DataEncodingEnum.ISO:
                        {
                            result = System.Text.Encoding.GetEncoding("iso-8859-1").GetString(ba);
                            break;
                        }
                }
            }
            catch
            {
                result = cadena;
            }
            return result;
        }
        #endregion
        #region Funciones varias
        private void _LaunchRequestErrorEvent(Exception err)
        {
            // Subscribers are notified before any throw, so a handler sees every error even when
            // ThrowExceptions makes the exception propagate.
            if (OnRequestError != null)
                OnRequestError.Invoke(this, new CSErrorArguments(err));
            if (ThrowExceptions)
            {
                // The original exception is wrapped in DorraTroException, so callers on this path
                // catch that type rather than the original one.
                throw (new DorraTroException(err));
            }
        }
        /// <summary>
        /// Lanza el evento asociado a las operaciones realizadas por el componente
        /// </summary>
        /// <param name="message"></param>
        /// <param name="nivel"></param>
        private void _LaunchLogEvent(string message)
        {
            // The one-argument form logs at Medium, and the two-argument form adds an empty stack
            // trace. All three overloads end in the same OnCSLog raise.
            _LaunchLogEvent(message, CSLogLevel.Medium);
        }
        private void _LaunchLogEvent(string message, CSLogLevel nivel)
        {
            _LaunchLogEvent(message, nivel, "");
        }
        private void _LaunchLogEvent(string message, CSLogLevel nivel, string stackTrace)
        {
            // With no subscriber attached, log messages are dropped.
            if (OnCSLog != null)
                OnCSLog.Invoke(this, new CSLogArguments(message, nivel, stackTrace));
        }
        private void _CheckAndLaunchGeneralException(Exception err)
        {
            // When ThrowExceptions is off this does nothing, so callers must already have written
            // the failure into their result object.
            if (ThrowExceptions)
            {
                throw (err);
            }
        }
        private T _LoadErrorMessage<T>(T result) where T : TSyncCloudResultBase
        {
            // Only positive codes are looked up. Codes of zero or below, such as the -1 set for
            // local failures, keep whatever message they already have.
            if (GetErrorMessagesFromService == true && result.ErrorCode > 0)
            {
                result.ErrorMessage = _GetErrorMessage(result.ErrorCode, "");
            }
            return result;
        }

        #endregion
        #endregion
        #endregion
        #endregion

        #region ICloneable Members

        /// <summary>
        /// Clonación de TSyncCloud.
        /// </summary>
        /// <returns></returns>
        public object Clone()
        {
            // MemberwiseClone makes a shallow copy: value fields are duplicated, but
            // reference-typed fields point at the same objects in both instances.
            return MemberwiseClone();
        }

        #endregion
    }
    /// <summary>
    /// SOAP Extension para añadir información al SOAP que se envía al WS. Básico para el funcionamiento de DorraTro.
    /// Se usa embebido a la DLL.
    /// </summary>
    internal class VRSSoapTraceExtension : System.Web.Services.Protocols.SoapExtension
    {
        /// <summary>
        /// oldStream is the stream the framework handed in; newStream is the in-memory buffer the
        /// proxy is given in its place.
        /// </summary>
        Stream oldStream;
        Stream newStream;

        // Save the Stream representing the SOAP request or SOAP response into 
        // a local memory buffer.
        public override System.IO.Stream ChainStream(System.IO.Stream stream)
        {

            // The SOAP framework calls ChainStream before it processes a message. Returning a
            // MemoryStream lets ProcessMessage hold the whole message before it moves on.
            oldStream = stream;
            newStream = new MemoryStream();
            return newStream;


        }

        public override object GetInitializer(LogicalMethodInfo methodInfo, SoapExtensionAttribute attribute)
        {
            // The initializer is empty and Initialize ignores it, so the extension keeps no
            // per-method state.
            return "";
        }

        public override object GetInitializer(Type WebServiceType)
        {
            return "";
        }
        public override void Initialize(object initializer)
        {

        }

        // This method is called at each SoapMessageStage of a message.
        public override void ProcessMessage(System.Web.Services.Protocols.SoapMessage message)
        {
            // For a request, the proxy writes into the buffer during serialization. For a
            // response, the buffer must be filled before the proxy starts reading.
            switch (message.Stage)
            {
                case System.Web.Services.Protocols.SoapMessageStage.BeforeSerialize:
                    break;
                case System.Web.Services.Protocols.SoapMessageStage.AfterSerialize:
                    // The request written to the buffer goes on to the network stream.
                    newStream.Position = 0;
                    // Without this copy, the serialized request would stay in the buffer and never
                    // reach the network stream.
                    newStream.CopyTo(oldStream);
                    break;
                case System.Web.Services.Protocols.SoapMessageStage.BeforeDeserialize:
                    // The response is copied into the buffer, which the client then reads.
                    oldStream.CopyTo(newStream);
                    // Rewinding lets deserialization read the buffered response from its start.
                    newStream.Position = 0;
                    break;
                case System.Web.Services.Protocols.SoapMessageStage.AfterDeserialize:
                    break;
            }
        }
    }

    /// <summary>
    /// Atributo del SOAP Extension de DorraTro para añadir información a los WS que se usan con la plataforma.
    /// Se usa embebido a la DLL.
    /// Operativa: Esto es un método estándar para añadir SOAP extensions a las aplicaciones que consumen webservices. 
    /// </summary>
    [AttributeUsage(System.AttributeTargets.Method)]
    internal class VRSSoapTraceExtensionAttribute : System.Web.Services.Protocols.SoapExtensionAttribute
    {

        private int priority;

        public override Type ExtensionType
        {
            // Tells the SOAP framework which extension class to create for a web method marked
            // with this attribute.
            get { return typeof(VRSSoapTraceExtension); }
        }
        public override int Priority
        {
            get
            {
                // Priority is plain storage; the framework reads it to order this extension among
                // others applied to the same method.
                return priority;
            }
            set
            {
                priority = value;
            }
        }
    }
}
#pragma warning restore 1591
