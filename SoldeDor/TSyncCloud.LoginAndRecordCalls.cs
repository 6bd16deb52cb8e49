/*
 * Sends login, read and write requests to a remote web service and turns its JSON replies into
 * result objects. Each call builds the auth JSON and may encrypt it and the payload with a new key
 * and IV made for that call. It then logs the parameters, calls the matching _WS method, and
 * decrypts and parses the reply. An ERR equal to ConstantesCS.CS_ERR_OK marks success; other codes
 * and caught exceptions go to _CheckAndLaunchGeneralException or _LaunchRequestErrorEvent, and the
 * result passes through _LoadErrorMessage. The read and write paths clear _Token, call
 * _LoginUserAndSetToken, and then put whatever _Token holds into their auth JSON.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Text;
using SoldeDor.CS_WS;
using ZensaLor.Classes;
using CSEventArgs = ZensaLor.CSEventArgs;
using SoldeDor.Responses;
using SoldeDor.Internals;
using ZensaLor.Options;
using System.Web.Services.Protocols;
using System.Collections.Concurrent;

using Newtonsoft.Json;

namespace SoldeDor
{
	public partial class TSyncCloud : System.ComponentModel.Component, ICloneable
	{
		#region "WS Calls"
	
		/// <summary>
		/// Returns ValidLogin true without calling the service when NeedsLogin is false, or when
		/// both ApiKey and ApiSecret are set. Only a missing key or secret leads to the LoginUser
		/// call, which sends user name, password, device ID and app key. On success the returned
		/// token is also stored in _Token.
		/// </summary>
		private Login_Result _LoginUserAndSetTokenComplete()
		{
			Login_Result LR = new Login_Result { ValidLogin = false };


			_LaunchLogEvent("Login");

			if (NeedsLogin)
			{
				_LaunchLogEvent("Login: Necesita Login");
				if (string.IsNullOrEmpty(ApiKey) || string.IsNullOrEmpty(ApiSecret))
				{
					string TextoAuthClass = "";
					string TextoAuthClassEnc = "";
					string TextoDatosPlataforma = "";
					EncDetails EncD = new EncDetails();
					JsonSerializerSettings j = new JsonSerializerSettings
					{
						NullValueHandling = NullValueHandling.Ignore
					};

					// The settings above drop null properties from the JSON, so unset fields such
					// as apikey and token are not sent.
					TextoAuthClass = Newtonsoft.Json.JsonConvert.SerializeObject(new AuthClass { appkey = AppRegistryKey, imei = DeviceID, pass = UserPass, user = UserName }, j);

					FunctionOptions fo = new FunctionOptions(FunctionOptions.ReturnModeEnum.AFFECTED_RECORDS, FunctionOptions.ReturnFormatEnum.JSON);

					Dictionary<string, string> de = fo.GetStringOptions();
					TextoDatosPlataforma = Newtonsoft.Json.JsonConvert.SerializeObject(de);


					//Encripta si es necesario

					if (MustEncryptData)
					{
						// Each call makes a random 16-character key and IV. They encrypt the
						// request and decrypt the reply, and are themselves sent encrypted with
						// the app-wide key and IV as the first parameter. Without encryption that
						// first parameter stays empty and the auth JSON is sent as plain text.
						EncD.key = Utils.GenerateRandomString(16);
						EncD.iv = Utils.GenerateRandomString(16);

						string TextoEncString = Newtonsoft.Json.JsonConvert.SerializeObject(EncD);

						TextoAuthClass = Utils.EncryptString(TextoAuthClass, EncD.key, EncD.iv);

						TextoAuthClassEnc = Utils.EncryptString(TextoEncString, AppEncryptKey, AppEncryptIV);
					}

					try
					{
						_LaunchLogEvent("Login: Call WS", CSEventArgs.CSLogLevel.Debug);
						_LaunchLogEvent("Login: EncStringEnc: " + TextoAuthClassEnc, CSEventArgs.CSLogLevel.Debug);
						// The plain auth JSON, which holds the password, is replaced by a
						// placeholder in the log; only its encrypted form is written.
						_LaunchLogEvent("Login: AuthDataEnc: " + (MustEncryptData ? TextoAuthClass : "[oculto]"), CSEventArgs.CSLogLevel.Debug);
						_LaunchLogEvent("Login: AppName: " + AppName, CSEventArgs.CSLogLevel.Debug);
						_LaunchLogEvent("Login: AppVersion: " + AppVersion, CSEventArgs.CSLogLevel.Debug);
						_LaunchLogEvent("Login: FunctionOptionsEnc: " + TextoDatosPlataforma, CSEventArgs.CSLogLevel.Debug);
						_LaunchLogEvent("Login: URL: " + this._WS.Url, CSEventArgs.CSLogLevel.Debug);

						string RespuestaWS = _WS.LoginUser(TextoAuthClassEnc, TextoAuthClass, AppName, AppVersion, TextoDatosPlataforma);

						string TextoRespuesta = RespuestaWS;

						_LaunchLogEvent("Login: Response (antes desencriptar): " + TextoRespuesta, CSEventArgs.CSLogLevel.Debug);

						if (MustEncryptData)
						{
							try
							{
								TextoRespuesta = Utils.DecryptString(RespuestaWS, EncD.key, EncD.iv);
							}
							catch (Exception ex)
							{
								// If decryption fails but the raw reply parses as a flat string
								// dictionary, the raw text is kept and parsed below as is, so an
								// unencrypted reply is still read. Otherwise the decryption
								// exception is rethrown and reaches the general catch.
								try
								{
									JsonConvert.DeserializeObject<Dictionary<string, string>>(TextoRespuesta);
								}
								catch
								{
									throw ex;
								}
							}
							
						}

						_LaunchLogEvent("Login: Response: " + TextoRespuesta, CSEventArgs.CSLogLevel.Debug);

						Resp_Login_Normal RLN = Newtonsoft.Json.JsonConvert.DeserializeObject<Resp_Login_Normal>(TextoRespuesta);

						LR.ErrorCode = RLN.ERR;
					
						// Only this branch sets the token. Any other code leaves ValidLogin false
						// and UserToken unset, while ErrorCode carries the service code.
						if (RLN.ERR == ConstantesCS.CS_ERR_OK)
						{
							LR.UserToken = RLN.TOK;
							_Token = RLN.TOK;
							LR.ValidLogin = true;
						}
						else
						{
							_LaunchLogEvent("Login: Error: " + RLN.ERR, CSEventArgs.CSLogLevel.Error);
							_CheckAndLaunchGeneralException(new WSOperationException("Error al autenticarse en Loginuser", RLN.ERR));
						}
					}
					catch (LoginUserException ex)
					{
						_LaunchLogEvent("Login: Error login: " + ex.Message + " (" + ex.CSErrorCode + ")", CSEventArgs.CSLogLevel.Error, ex.StackTrace);
						_CheckAndLaunchGeneralException(ex);
					}
					catch (Exception ex)
					{
						// Other failures, such as a decryption or JSON error, are logged and
						// raised as a request error event, and the result keeps ValidLogin false.
						_LaunchLogEvent("Login: Error General: " + ex.Message, CSEventArgs.CSLogLevel.Error, ex.StackTrace);
						_LaunchRequestErrorEvent(ex);
					}
				}
				else
				{
					LR.ErrorCode = ConstantesCS.CS_ERR_OK;
					LR.ValidLogin = true;
				}
			}
			else
			{
				LR.ErrorCode = ConstantesCS.CS_ERR_OK;
				LR.ValidLogin = true;
			}

			LR = _LoadErrorMessage(LR);
			

			return LR;
		}




		/// <summary>
		/// Reads the rows of tablename that changed since LastSyncTableID. GRR.LSD starts as the
		/// passed ID, so a failed call hands back the same sync point; on success it moves to the
		/// LSD from the reply.
		/// </summary>
		private GetRecords_Result _GetData(string tablename, string LastSyncTableID, GetRecordsOptions opts)
		{
			_LaunchLogEvent("GetData");

			GetRecords_Result GRR = new GetRecords_Result();
			GRR.LSD = LastSyncTableID;

			string AuthParams = "";
			string AuthParamsEnc = "";
			string Datos = "";
			string FunctionOptions = "";

			// With the token cleared first, the auth JSON below carries only a token set by this
			// call's login. When NeedsLogin is false no auth JSON is built and AuthParams stays
			// empty.
			_Token = "";
			
			EncDetails EncD = new EncDetails();

			if (NeedsLogin)
			{
				// The auth JSON is still built after a failed login unless
				// _CheckAndLaunchGeneralException stops execution.
				if (!_LoginUserAndSetToken())
					_CheckAndLaunchGeneralException(new Exception("Error al autenticar el usuario"));

				AuthParams = Newtonsoft.Json.JsonConvert.SerializeObject(new AuthClass { appkey = AppRegistryKey, imei = DeviceID, apikey = ApiKey, apisecret = ApiSecret, token = _Token, user = UserName }, new JsonSerializerSettings { NullValueHandling = NullValueHandling.Ignore });
			}

			Datos = Newtonsoft.Json.JsonConvert.SerializeObject(opts.GetDictionary(), new JsonSerializerSettings { NullValueHandling = NullValueHandling.Ignore });
			FunctionOptions = Newtonsoft.Json.JsonConvert.SerializeObject(new ZensaLor.Options.FunctionOptions(ZensaLor.Options.FunctionOptions.ReturnModeEnum.AFFECTED_RECORDS, ZensaLor.Options.FunctionOptions.ReturnFormatEnum.JSON).GetStringOptions());


			//Encripta si es necesario

			if (MustEncryptData)
			{
				EncD.key = Utils.GenerateRandomString(16);
				EncD.iv = Utils.GenerateRandomString(16);

				string TextoEncString = Newtonsoft.Json.JsonConvert.SerializeObject(EncD);

				// The auth data and the options share the per-call key, and only the key pair is
				// wrapped with the app key. FunctionOptions is sent unencrypted.
				AuthParams = Utils.EncryptString(AuthParams, EncD.key, EncD.iv);

				Datos = Utils.EncryptString(Datos, EncD.key, EncD.iv);

				AuthParamsEnc = Utils.EncryptString(TextoEncString, AppEncryptKey, AppEncryptIV);
			}

			try
			{
				_LaunchLogEvent("GetData: Call WS", CSEventArgs.CSLogLevel.Debug);
				_LaunchLogEvent("GetData: EncStringEnc: " + AuthParamsEnc, CSEventArgs.CSLogLevel.Debug);
				_LaunchLogEvent("GetData: AuthDataEnc: " + (MustEncryptData ? AuthParams : "[oculto]"), CSEventArgs.CSLogLevel.Debug);
				_LaunchLogEvent("GetData: AppName: " + AppName, CSEventArgs.CSLogLevel.Debug);
				_LaunchLogEvent("GetData: AppVersion: " + AppVersion, CSEventArgs.CSLogLevel.Debug);
				_LaunchLogEvent("GetData: tablename: " + tablename, CSEventArgs.CSLogLevel.Debug);
				_LaunchLogEvent("GetData: LastSyncTableID: " + LastSyncTableID, CSEventArgs.CSLogLevel.Debug);
				_LaunchLogEvent("GetData: GetRecordsOptsEnc: " + Datos, CSEventArgs.CSLogLevel.Debug);
				_LaunchLogEvent("GetData: FunctionOptionsEnc: " + FunctionOptions, CSEventArgs.CSLogLevel.Debug);


				string RespuestaWS = _WS.GetRecords(AuthParamsEnc, AuthParams, AppName, AppVersion, tablename, LastSyncTableID, Datos, FunctionOptions);

				string TextoRespuesta = RespuestaWS;

				if (MustEncryptData)
				{
					TextoRespuesta = Utils.DecryptString(RespuestaWS, EncD.key, EncD.iv);
				}

				
				// The raw text is stored before parsing, so it is kept even when deserialization
				// fails.
				GRR.ResponseRawMessage = TextoRespuesta;

				_LaunchLogEvent("GetData: Response: " + TextoRespuesta, CSEventArgs.CSLogLevel.Debug);

				Resp_GetRecords_Normal RLN = Newtonsoft.Json.JsonConvert.DeserializeObject<Resp_GetRecords_Normal>(TextoRespuesta);

				GRR.ErrorCode = RLN.ERR;
				if (RLN.ERR == ConstantesCS.CS_ERR_OK)
				{
					var Valores = new List<Dictionary<string, string>>();
					// The reply sends column names once in HD and each row in VA as a positional
					// list, so value i maps to HD[i]. For HD [ID, NAME] and a row [7, x], the
					// result row is {ID: 7, NAME: x}, after each value passes through
					// _GetParsedStringToGet. A duplicate header name makes Dictionary.Add throw,
					// which ends in the general catch.
					foreach (var R in RLN.VA)
					{
						Dictionary<string, string> Cols = new Dictionary<string, string>();
						for (int i = 0; i <= R.Count - 1; i++)
						{
							string NombreColumna = RLN.HD[i];
							string Valor = _GetParsedStringToGet(R[i], GetDataEncoding);
							Cols.Add(NombreColumna, Valor);
						}
						Valores.Add(Cols);
					}
					GRR.Valores = Valores;

					GRR.LSD = RLN.LSD;
					// The counts come back from the service and are converted here; a null count
					// converts to 0.
					GRR.CantidadDeRegistrosRetornados = Convert.ToInt32(RLN.NR);
					GRR.CantidadDeRegistrosTotales = Convert.ToInt32(RLN.CTR);
					GRR.CantidadDeRegistrosFiltrados = Convert.ToInt32(RLN.CFR);
				}
				else
				{
					_LaunchLogEvent("GetData: Error: " + RLN.ERR, CSEventArgs.CSLogLevel.Error);
					_CheckAndLaunchGeneralException(new WSOperationException("Error al obtener datos", RLN.ERR));
				}
			}
			catch (WSOperationException ex)
			{
				// Service errors raised from the else branch arrive here, and their message and
				// stack trace are kept in the result.
				GRR.GlobalErrStackTrace = ex.StackTrace;
				GRR.GlobalErrMessage = ex.Message;
				_CheckAndLaunchGeneralException(ex);
			}
			catch (Exception ex)
			{
				// Any other failure, such as a decryption or JSON error, is logged and raised as a
				// request error event, and its message and stack trace are stored in the result.
				_LaunchLogEvent("GetData: Error General: " + ex.Message, CSEventArgs.CSLogLevel.Error);

				_LaunchRequestErrorEvent(ex);
				GRR.GlobalErrStackTrace = ex.StackTrace;
				GRR.GlobalErrMessage = ex.Message;
			}

			GRR = _LoadErrorMessage(GRR);

			return GRR;
		}


		/// <summary>
		/// Inserts, updates or deletes rows in tablename, depending on operacion. Each row is a
		/// column-to-value dictionary, and the per-record outcomes are collected into RV.Valores.
		/// </summary>
		private SaveRecords_Result _SaveData(string tablename, List<Dictionary<string, string>> datos, bool ModifyIfExists, ConstantesCS.OperacionGuardado operacion)
		{
			_LaunchLogEvent("SaveData");
			SaveRecords_Result RV = new SaveRecords_Result();

			string AuthParams = "";
			string AuthParamsEnc = "";
			string Datos = "";
			string FunctionOptions = "";

			_Token = "";

			EncDetails EncD = new EncDetails();


			if (NeedsLogin)
			{
				if (!_LoginUserAndSetToken())
					_CheckAndLaunchGeneralException(new Exception("Error al autenticar"));

				AuthParams = Newtonsoft.Json.JsonConvert.SerializeObject(new AuthClass { appkey = AppRegistryKey, imei = DeviceID, apikey = ApiKey, apisecret = ApiSecret, token = _Token, user = UserName }, new JsonSerializerSettings { NullValueHandling = NullValueHandling.Ignore });
			}


			// Values are rewritten in the caller's own dictionaries, so after the call the passed
			// list holds the parsed strings. Keys are copied to a list first because assigning
			// through the indexer while enumerating Keys would invalidate the enumerator.
			for (int i = 0; i <= datos.Count - 1; i++)
			{
				List<string> Llaves = new List<string>(datos[i].Keys);
				for (int j = 0; j <= Llaves.Count - 1; j++)
				{
					datos[i][Llaves[j]] = _GetParsedStringToSave(datos[i][Llaves[j]], SaveDataEncoding);
				}
			}

			Datos = Newtonsoft.Json.JsonConvert.SerializeObject(datos, new JsonSerializerSettings { NullValueHandling = NullValueHandling.Ignore });

			// Base64 wrapping happens before encryption, and the same flag is passed into
			// FunctionOptions below; for example the JSON [] becomes W10=.
			if (DataToSaveIsInBase64Format)
				Datos = Convert.ToBase64String(Encoding.UTF8.GetBytes(Datos));

			ZensaLor.Options.FunctionOptions FO = new ZensaLor.Options.FunctionOptions(ZensaLor.Options.FunctionOptions.ReturnModeEnum.AFFECTED_RECORDS, ZensaLor.Options.FunctionOptions.ReturnFormatEnum.JSON, DataToSaveIsInBase64Format);
			FunctionOptions = Newtonsoft.Json.JsonConvert.SerializeObject(FO.GetStringOptions());
			//Encripta si es necesario

			if (MustEncryptData)
			{
				EncD.key = Utils.GenerateRandomString(16);
				EncD.iv = Utils.GenerateRandomString(16);

				string TextoEncString = Newtonsoft.Json.JsonConvert.SerializeObject(EncD);

				AuthParams = Utils.EncryptString(AuthParams, EncD.key, EncD.iv);
				Datos = Utils.EncryptString(Datos, EncD.key, EncD.iv);

				AuthParamsEnc = Utils.EncryptString(TextoEncString, AppEncryptKey, AppEncryptIV);
			}

			try
			{
				string RespuestaWS = "";
				_LaunchLogEvent("SaveData: Call WS", CSEventArgs.CSLogLevel.Debug);
				_LaunchLogEvent("SaveData: Operation: " + operacion.ToString(), CSEventArgs.CSLogLevel.Debug);
				_LaunchLogEvent("SaveData: EncStringEnc: " + AuthParamsEnc, CSEventArgs.CSLogLevel.Debug);
				_LaunchLogEvent("SaveData: AuthDataEnc: " + (MustEncryptData ? AuthParams : "[oculto]"), CSEventArgs.CSLogLevel.Debug);
				_LaunchLogEvent("SaveData: AppName: " + AppName, CSEventArgs.CSLogLevel.Debug);
				_LaunchLogEvent("SaveData: AppVersion: " + AppVersion, CSEventArgs.CSLogLevel.Debug);
				_LaunchLogEvent("SaveData: tablename: " + tablename, CSEventArgs.CSLogLevel.Debug);
				_LaunchLogEvent("SaveData: DataEnc: " + Datos, CSEventArgs.CSLogLevel.Debug);
				_LaunchLogEvent("SaveData: ModifyIfExists: " + ModifyIfExists, CSEventArgs.CSLogLevel.Debug);
				_LaunchLogEvent("SaveData: FunctionOptionsEnc: " + FunctionOptions, CSEventArgs.CSLogLevel.Debug);

				// Only insert takes ModifyIfExists. Any other operation value leaves RespuestaWS
				// empty. Without encryption, the empty string deserializes to null and reading ERR
				// throws, which the general catch handles.
				switch (operacion)
				{
					case ConstantesCS.OperacionGuardado.Insertar:
						RespuestaWS = _WS.InsertRecords(AuthParamsEnc, AuthParams, AppName, AppVersion, tablename, Datos, "json", ModifyIfExists, FunctionOptions);
						break;
					case ConstantesCS.OperacionGuardado.Actualizar:
						RespuestaWS = _WS.UpdateRecords(AuthParamsEnc, AuthParams, AppName, AppVersion, tablename, Datos, "json", FunctionOptions);
						break;
					case ConstantesCS.OperacionGuardado.Eliminar:
						RespuestaWS = _WS.DeleteRecords(AuthParamsEnc, AuthParams, AppName, AppVersion, tablename, Datos, "json", FunctionOptions);
						break;
					default:
						break;
				}

				string TextoRespuesta = RespuestaWS;

				if (MustEncryptData)
				{
					TextoRespuesta = Utils.DecryptString(RespuestaWS, EncD.key, EncD.iv);
				}

				RV.ResponseRawMessage = TextoRespuesta;

				_LaunchLogEvent("SaveData: Response: " + TextoRespuesta, CSEventArgs.CSLogLevel.Debug);

				Resp_SaveRecords_Normal RLN = Newtonsoft.Json.JsonConvert.DeserializeObject<Resp_SaveRecords_Normal>(TextoRespuesta);


				RV.ErrorCode = RLN.ERR;
				if (RLN.ERR == ConstantesCS.CS_ERR_OK)
				{
					RV.GlobalResult = Convert.ToInt32(RLN.RES);
					// Each returned record gives its ID, LSD and STA status; a missing key becomes
					// an empty string rather than an error.
					foreach (var DD in RLN.VA)
					{
						SaveRecords_ResultRecord G = new SaveRecords_ResultRecord();
						G.ID_Value = DD.ContainsKey("ID") ? DD["ID"] : "";
						G.LSD = DD.ContainsKey("LSD") ? DD["LSD"] : "";
						G.Status = DD.ContainsKey("STA") ? DD["STA"] : "";
						RV.Valores.Add(G);
					}
				}
				else
				{
					_LaunchLogEvent("SaveData: Error: " + RLN.ERR, CSEventArgs.CSLogLevel.Error);
					_CheckAndLaunchGeneralException(new WSOperationException("Error al obtener datos", RLN.ERR));
				}

			}
			catch (WSOperationException ex)
			{
				// Unlike the read path, no error message or stack trace is stored in the result
				// here.
				_CheckAndLaunchGeneralException(ex);
			}
			catch (Exception ex)
			{
				_LaunchLogEvent("SaveData: Error General: " + ex.Message, CSEventArgs.CSLogLevel.Error);

				// Failures such as a decryption, JSON or count conversion error are logged and
				// raised as a request error event; RV keeps whatever was filled before the
				// failure.
				_LaunchRequestErrorEvent(ex);
			}

			RV = _LoadErrorMessage(RV);
			return RV;
		}
		#endregion
	}
}
