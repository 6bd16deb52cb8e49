using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Web.Services;
using System.Web.Services.Protocols;
using System.Xml.Serialization;
using SoldeDor;
using SoldeDor.Controls;
using SoldeDor.CS_WS;
using Xunit;
using ZensaLor.Classes;
using ZensaLor.Controls;
using ZensaLor.CSEventArgs;
using ZensaLor.Internals;
using ZensaLor.Options;

namespace SyncCloud.Tests
{
	public class ServiceTests
	{
		/// <summary>
		/// Puts the library's SOAP extension on a proxy's GetWSVersion.
		/// </summary>
		private class TrazaAttribute : SoapExtensionAttribute
		{
			public override Type ExtensionType => typeof(TSyncCloud).Assembly.GetType("SoldeDor.VRSSoapTraceExtension");
			public override int Priority { get; set; }
		}

		[WebServiceBinding(Name = "DorraTroWebServiceBinding", Namespace = DorraTroWebService.NS)]
		private class ProxyConTraza : SoapHttpClientProtocol
		{
			[Traza]
			[SoapRpcMethod(DorraTroWebService.NS + "#GetWSVersion", RequestNamespace = DorraTroWebService.NS, ResponseNamespace = DorraTroWebService.NS)]
			[return: SoapElement("return")]
			public string GetWSVersion() { return (string)Invoke("GetWSVersion", new object[0])[0]; }
		}

		private static Dictionary<string, string> Cliente(string nombre, string edad)
		{
			return new Dictionary<string, string> { { "Nombre", nombre }, { "Edad", edad } };
		}

		[Fact]
		public void ServiceUrlVersionAndAsyncTest()
		{
			using (var e = new Entorno())
			{
				Assert.Equal(TSyncCloud.GetDefaultWSURL(), new TSyncCloud().GetCurrentURL());
				Assert.Equal(e.Servidor.Url, e.Cliente.GetCurrentURL());
				Assert.Equal("1.0.0-standin", e.Cliente.GetWSVersion());
				Assert.Equal("1.0.0-standin", new ProxyConTraza { Url = e.Servidor.Url }.GetWSVersion());

				e.Cliente.Test();
				var reloj = Stopwatch.StartNew();
				while (!e.Servidor.Servicio.Llamadas.Contains("GetWSVersion") && reloj.ElapsedMilliseconds < 5000)
					Thread.Sleep(20);
				Assert.Contains("GetWSVersion", e.Servidor.Servicio.Llamadas);
			}
		}

		[Theory]
		[InlineData(true)]
		[InlineData(false)]
		public void Login_RightAndWrongPassword(bool cifrar)
		{
			using (var e = new Entorno(cifrar))
			{
				Assert.True(e.Cliente.Login());
				var ok = e.Cliente.LoginComplete();
				Assert.True(ok.ValidLogin);
				Assert.NotEqual("", ok.UserToken);

				e.Cliente.UserPass = "mala";
				var mal = e.Cliente.LoginComplete();
				Assert.False(mal.ValidLogin);
				Assert.Equal(ConstantesCS.CS_ERR_LOGIN_ERROR, mal.ErrorCode);
				Assert.Equal("Usuario o contraseña incorrectos", mal.ErrorMessage);
				Assert.False(e.Cliente.Login());
				Assert.Equal(ConstantesCS.CS_ERR_INVALID_TOKEN, e.Cliente.GetData("Clientes", "0").ErrorCode);
				Assert.Equal("El token no es válido", e.Cliente.SaveData("Clientes", new List<Dictionary<string, string>> { Cliente("A", "1") }).ErrorMessage);
			}
		}

		[Theory]
		[InlineData(true)]
		[InlineData(false)]
		public void SaveData_ThenGetData_ReadsTheRecordsBack(bool cifrar)
		{
			using (var e = new Entorno(cifrar))
			{
				var r = e.Cliente.SaveData("Clientes", new List<Dictionary<string, string>> { Cliente("Eva", "30"), Cliente("Juan", "41") });
				Assert.Equal(0, r.ErrorCode);
				Assert.Equal(ConstantesCS.RES_ERR_OK, r.GlobalResult);
				Assert.Equal(new[] { "1", "2" }, r.Valores.Select(v => v.ID_Value));

				var g = e.Cliente.GetData("Clientes", "0");
				Assert.Equal(0, g.ErrorCode);
				Assert.Equal(new[] { "Eva", "Juan" }, g.Valores.Select(v => v["Nombre"]));
				Assert.Equal("ana", g.Valores[0]["CreationUserName"]);
				Assert.Equal(2, g.CantidadDeRegistrosTotales);

				e.Cliente.DataToSaveIsInBase64Format = true;
				e.Cliente.SaveData("Clientes", Cliente("Ñandú Ωμέγα", "5"));
				Assert.Equal("Ñandú Ωμέγα", e.Cliente.GetData("Clientes", "0").Valores[2]["Nombre"]);
			}
		}

		[Fact]
		public void GetData_AppliesOptions()
		{
			using (var e = new Entorno())
			{
				e.Cliente.InsertData("Clientes", new List<Dictionary<string, string>> { Cliente("Eva", "30"), Cliente("Juan", "41"), Cliente("Luz", "52"), Cliente("Olga", "9") });
				var opts = new GetRecordsOptions();
				opts.AddAndFiltersToFilter("edad", new List<FilterDetails> { new FilterDetails("Edad", "10", FilterOperator.Greater) });
				opts.AddOrFiltersToFilter("edad", new List<FilterDetails> { new FilterDetails("Nombre", "u", FilterOperator.Like), new FilterDetails("Nombre", new List<string> { "Eva" }) });
				opts.AddOrderField("Edad", "desc");
				opts.SetLimit(2);
				opts.AddFieldsToReturn("Nombre,Edad");

				var g = e.Cliente.GetData("Clientes", "0", opts);

				Assert.Equal(new[] { "Luz", "Juan" }, g.Valores.Select(v => v["Nombre"]));
				Assert.Equal(new[] { "Nombre", "Edad" }, g.Valores[0].Keys);
				Assert.Equal(4, g.CantidadDeRegistrosTotales);
				Assert.Equal(3, g.CantidadDeRegistrosFiltrados);
				Assert.Equal(2, g.CantidadDeRegistrosRetornados);
			}
		}

		[Fact]
		public void GetData_WithTheLsdOfAFormerCall_ReturnsOnlyLaterChanges()
		{
			using (var e = new Entorno())
			{
				e.Cliente.InsertData("Clientes", Cliente("Eva", "30"));
				var primera = e.Cliente.GetData("Clientes", "0");
				e.Cliente.InsertData("Clientes", Cliente("Juan", "41"));

				var segunda = e.Cliente.GetData("Clientes", primera.LSD);

				Assert.Equal(new[] { "Juan" }, segunda.Valores.Select(v => v["Nombre"]));
				Assert.NotEqual(primera.LSD, segunda.LSD);
				Assert.Empty(e.Cliente.GetData("Clientes", segunda.LSD).Valores);
			}
		}

		[Fact]
		public void InsertUpdateDelete_AndModifyIfExists()
		{
			using (var e = new Entorno())
			{
				e.Cliente.InsertData("Clientes", Cliente("Eva", "30"));
				var eva = new Dictionary<string, string> { { "Id", "1" }, { "Nombre", "Eva" }, { "Edad", "31" } };

				Assert.Equal(ConstantesCS.RES_ERR_ALREADY_EXISTS.ToString(), e.Cliente.InsertData("Clientes", eva).Valores[0].Status);
				Assert.Equal(ConstantesCS.RES_ERR_OK.ToString(), e.Cliente.InsertData("Clientes", eva, true).Valores[0].Status);
				Assert.Equal("31", e.Cliente.GetData("Clientes", "0").Valores[0]["Edad"]);

				var u = e.Cliente.UpdateData("Clientes", new Dictionary<string, string> { { "Id", "1" }, { "Edad", "32" } });
				Assert.Equal(ConstantesCS.RES_ERR_OK.ToString(), u.Valores[0].Status);
				Assert.Equal("32", e.Cliente.GetData("Clientes", "0").Valores[0]["Edad"]);
				Assert.Equal(ConstantesCS.RES_ERR_OBJ_NO_EXISTS.ToString(), e.Cliente.UpdateData("Clientes", new Dictionary<string, string> { { "Id", "9" }, { "Edad", "1" } }).Valores[0].Status);

				Assert.Equal(ConstantesCS.RES_ERR_OK.ToString(), e.Cliente.DeleteData("Clientes", new Dictionary<string, string> { { "Id", "1" } }).Valores[0].Status);
				Assert.Equal("1", e.Cliente.GetData("Clientes", "0").Valores[0]["Deleted"]);
				var sinBorrados = new GetRecordsOptions();
				sinBorrados.SetShowNoDeletedFilter();
				Assert.Empty(e.Cliente.GetData("Clientes", "0", sinBorrados).Valores);
				var conBorrados = new GetRecordsOptions { ShowDeletedRows = true };
				conBorrados.AddAndFiltersToFilter("g", new List<FilterDetails> { new FilterDetails("Nombre", "Eva") });
				Assert.Single(e.Cliente.GetData("Clientes", "0", conBorrados).Valores);
				Assert.Equal(ConstantesCS.RES_ERR_OBJ_NO_EXISTS.ToString(), e.Cliente.DeleteData("Clientes", new Dictionary<string, string> { { "Id", "1" } }).Valores[0].Status);
			}
		}

		[Fact]
		public void Save_RejectsMissingRequiredFieldAndUnknownTable()
		{
			using (var e = new Entorno())
			{
				var r = e.Cliente.InsertData("Clientes", new Dictionary<string, string> { { "Edad", "3" } });
				Assert.Equal(ConstantesCS.RES_ERR_SQL_ERR.ToString(), r.Valores[0].Status);
				Assert.Equal(ConstantesCS.RES_ERR_SQL_ERR, r.GlobalResult);
				Assert.Equal(ConstantesCS.RES_ERR_TABLE_NO_EDXISTS.ToString(), e.Cliente.InsertData("Nada", Cliente("A", "1")).Valores[0].Status);
				var nada = e.Cliente.GetData("Nada", "0");
				Assert.Equal(ConstantesCS.CS_ERR_GET_UNKNOWN, nada.ErrorCode);
				Assert.Equal("Error desconocido al obtener los datos", nada.ErrorMessage);
			}
		}

		[Fact]
		public void ApiKeyAndSecret_AuthenticateWithoutLogin()
		{
			using (var e = new Entorno())
			{
				e.Cliente.UserPass = "mala";
				e.Cliente.ApiKey = "ana-api-key";
				e.Cliente.ApiSecret = "ana-api-secret";
				Assert.Equal(0, e.Cliente.GetData("Colores", "0").ErrorCode);

				e.Cliente.ApiSecret = "otro";
				Assert.Equal(ConstantesCS.CS_ERR_APIKEY_SECRETMISSMATCH, e.Cliente.GetData("Colores", "0").ErrorCode);
				e.Cliente.ApiKey = "nadie";
				Assert.Equal(ConstantesCS.CS_ERR_NO_APIKEY, e.Cliente.GetData("Colores", "0").ErrorCode);
			}
		}

		[Theory]
		[InlineData(true)]
		[InlineData(false)]
		public void AccessFieldsAndConnectionDetails(bool cifrar)
		{
			using (var e = new Entorno(cifrar))
			{
				Assert.Equal("admin", e.Cliente.GetAccessField("Rol"));
				Assert.Equal("lector", e.Cliente.GetAccessFieldOfUser("Rol", "luis"));
				Assert.Equal("editor", e.Cliente.GetAccessFieldOfUserAndApp("Rol", "ana", "Demo"));
				Assert.Equal("", e.Cliente.GetAccessFieldOfUserAndApp("Rol", "luis", "Demo"));

				Assert.Equal("ventas", e.Cliente.GetDatabase2ConnectionDetails("DB1")["Database"]);
				Assert.Equal("/etl/entrada", e.Cliente.GetETLConnectionDetails("ETL1")["Path"]);
				Assert.Equal("DB1", e.Cliente.GetConnectionDetails("Database", "ventas")["Database2ID"]);
				Assert.Empty(e.Cliente.GetDatabase2ConnectionDetails("DB9"));
			}
		}

		[Fact]
		public void UserAppConfigAndUserData()
		{
			using (var e = new Entorno())
			{
				Assert.Equal("oscuro", e.Cliente.GetUserAppConfig().Configuracion["Tema"]);
				var sinConfig = e.Cliente.GetUserAppConfig("luis");
				Assert.Equal(ConstantesCS.CS_ERR_CCN_NO_USERAPP_CONFIG, sinConfig.ErrorCode);
				Assert.Equal("El usuario no tiene configuración para la aplicación", sinConfig.ErrorMessage);
				Assert.Equal("Ana Pérez", e.Cliente.GetUserData("ana").UserData["NombreCompleto"]);
				var nadie = e.Cliente.GetUserData("nadie");
				Assert.Equal(ConstantesCS.CS_ERR_SERVERF_NO_USER_FOUND, nadie.ErrorCode);
				Assert.Equal("No se encuentra el usuario", nadie.ErrorMessage);
				e.Cliente.ThrowExceptions = true;
				Assert.Equal(ConstantesCS.CS_ERR_SERVERF_NO_USER_FOUND, Assert.Throws<WSOperationException>(() => e.Cliente.GetUserData("nadie")).CSErrorCode);
			}
		}

		[Fact]
		public void AppTablesTableDefAndTableList()
		{
			using (var e = new Entorno())
			{
				var tablas = e.Cliente.GetAppTables();
				Assert.Equal(new[] { "Clientes", "Documentos", "Colores" }, tablas.Tablas.Keys);
				var id = tablas.Tablas["Clientes"].First(c => c.Name == "Id");
				Assert.True(id.PK && id.AutoGenPK && id.NotNull);

				var def = e.Cliente.GetAppTableDef("Colores");
				Assert.Equal(new[] { "Codigo", "Nombre" }, def.Campos.Select(c => c.Name));
				Assert.Equal(ConstantesCS.CSFieldTypeEnum.Varchar, def.Campos[0].GetDBType());
				Assert.Equal(ConstantesCS.CS_ERR_GET_UNKNOWN, e.Cliente.GetAppTableDef("Nada").ErrorCode);

				Assert.Equal(new[] { "Clientes", "Documentos", "Colores" }, e.Cliente.GetAppTablesOnly().Tablas);
			}
		}

		[Fact]
		public void ErrorMessagesAndDorraTroFunction()
		{
			using (var e = new Entorno())
			{
				Assert.Equal("El token no es válido", e.Cliente.GetErrorMessage(30));
				Assert.Equal("The token is not valid", e.Cliente.GetErrorMessage(30, "en"));
				Assert.Equal("Wrong user or password", e.Cliente.GetErrorMessageList("en")[20]);

				string raw = e.Cliente.DorraTroFunction("CS_GetAppTablesOnly", new Dictionary<string, string> { { "AppName", "Demo" }, { "AppVersion", "1" }, { "FunctionOptions", "" } });
				Assert.Equal("{\"ERR\":0,\"RES\":[\"Clientes\",\"Documentos\",\"Colores\"]}", raw);
				Assert.Contains("\"ERR\":" + ConstantesCS.CS_ERR_GET_FUNC_ERROR, e.Cliente.DorraTroFunction("NoExiste", new Dictionary<string, string> { { "AppName", "Demo" } }));
			}
		}

		[Fact]
		public void ComboValues_FromConstantListAndFromTableWithLabelExpression()
		{
			using (var e = new Entorno())
			{
				var campo = new TSyncCloudField { NombreCampo = "Color", TipoCampo = TSyncCloudField.SyncCloudFieldType.combobox };
				campo.Opciones.Valores.Add(new OptionValues { Valor = "1", Texto = "Uno" });
				Assert.Same(campo.Opciones.Valores, e.Cliente.GetComboValuesOfField(campo));

				campo.Opciones.SourceType = TSyncCloudFieldOptions.SourceTypeEnum.FromDorraTroTable;
				campo.Opciones.TableName = "Colores";
				campo.Opciones.KeyFieldName = "Codigo";
				campo.Opciones.TextFieldExpression = "$F(Nombre)F$ ($F(Codigo)F$)";
				var valores = TSyncCloud.GetComboValuesOfField(e.Cliente, campo);
				Assert.Equal(new[] { "AZ", "RO", "VE" }, valores.Select(v => v.Valor));
				Assert.Equal("Azul (AZ)", valores[0].Texto);

				campo.Opciones.TextFieldExpression = "Nombre";
				Assert.Equal("Rojo", TSyncCloud.GetComboValuesOfField(e.Cliente, campo)[1].Texto);
				campo.TipoCampo = TSyncCloudField.SyncCloudFieldType.Text;
				Assert.Empty(TSyncCloud.GetComboValuesOfField(e.Cliente, campo));
			}
		}

		[Fact]
		public void LogAndRequestErrorEvents_AndThrowExceptions()
		{
			using (var e = new Entorno())
			{
				var logs = new List<CSLogArguments>();
				var errores = new List<CSErrorArguments>();
				e.Cliente.OnCSLog += (s, a) => logs.Add(a);
				e.Cliente.OnRequestError += (s, a) => errores.Add(a);

				e.Cliente.Login();
				Assert.Contains(logs, l => l.Mensaje == "Login" && l.NivelMensaje == CSLogLevel.Medium);
				Assert.Contains(logs, l => l.Mensaje.StartsWith("Login: Response: {\"ERR\":0"));

				e.Cliente.WSUrl = "http://127.0.0.1:1/nada";
				Assert.Equal("", e.Cliente.GetWSVersion());
				Assert.Single(errores);

				e.Cliente.WSUrl = e.Servidor.Url;
				e.Cliente.UserPass = "mala";
				e.Cliente.ThrowExceptions = true;
				var ex = Assert.Throws<DorraTroException>(() => e.Cliente.LoginComplete());
				Assert.Equal(ConstantesCS.CS_ERR_LOGIN_ERROR, ((WSOperationException)ex.Error).CSErrorCode);
			}
		}

		[Fact]
		public void OptionsClass_KeepsItsFieldCache_AndRaisesItsEvents()
		{
			using (var e = new Entorno())
			{
				var opts = new DorraTroOptionsClass { WSClient = e.Cliente, TableName = "Colores" };
				opts.GetAllFields(e.Cliente, "Colores", new List<string>());
				Assert.Equal(new[] { "Codigo", "Nombre" }, opts.GetFieldDefinitions().Keys);

				var eventos = new List<string>();
				opts.OnDataLoading += (s, a) => eventos.Add("loading");
				opts.OnDataLoaded += (s, a) => eventos.Add("loaded");
				opts.OnCSLoadingDataError += (s, a) => eventos.Add("loading error " + a.ErrorNumber);
				opts.OnCSUpdateDataError += (s, a) => eventos.Add("update error " + a.ErrorNumber);
				Assert.Equal(3, opts.GetData().Valores.Count);
				opts.SendToUpdateData(new List<Dictionary<string, string>> { new Dictionary<string, string> { { "Codigo", "AZ" }, { "Nombre", "Añil" } } });
				opts.SendToUpdateData(new List<Dictionary<string, string>> { new Dictionary<string, string> { { "Codigo", "XX" }, { "Nombre", "Gris" } } });
				opts.TableName = "Nada";
				opts.GetData();

				Assert.Equal(new[] { "loading", "loaded", "update error " + ConstantesCS.RES_ERR_OBJ_NO_EXISTS, "loading", "loading error " + ConstantesCS.CS_ERR_GET_UNKNOWN, "loaded" }, eventos);
			}
		}
	}
}
