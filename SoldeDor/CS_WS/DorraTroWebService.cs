using System.ComponentModel;
using System.Threading;
using System.Web.Services;
using System.Web.Services.Protocols;
using System.Xml.Serialization;

namespace SoldeDor.CS_WS
{
    /// <summary>
    /// Cliente SOAP (rpc/encoded) del servicio web de sincronización. Cada operación devuelve un
    /// único texto: JSON, cifrado con la clave de la llamada cuando EncString no va vacío.
    /// </summary>
    [WebServiceBinding(Name = "DorraTroWebServiceBinding", Namespace = DorraTroWebService.NS)]
    public class DorraTroWebService : SoapHttpClientProtocol
    {
        public const string NS = "urn:DorraTroWebService";

        private SendOrPostCallback _GetWSVersionOperationCompleted;

        public event GetWSVersionCompletedEventHandler GetWSVersionCompleted;

        public DorraTroWebService()
        {
            Url = TSyncCloud.GetDefaultWSURL();
        }

        private string _Call(string operacion, params object[] parametros)
        {
            return (string)Invoke(operacion, parametros)[0];
        }

        [SoapRpcMethod(NS + "#LoginUser", RequestNamespace = NS, ResponseNamespace = NS)]
        [return: SoapElement("return")]
        public string LoginUser(string EncString, string AuthData, string AppName, string AppVersion, string FunctionOptions)
        {
            return _Call("LoginUser", EncString, AuthData, AppName, AppVersion, FunctionOptions);
        }

        [SoapRpcMethod(NS + "#GetRecords", RequestNamespace = NS, ResponseNamespace = NS)]
        [return: SoapElement("return")]
        public string GetRecords(string EncString, string AuthData, string AppName, string AppVersion, string TableName, string LastSyncTableID, string Options, string FunctionOptions)
        {
            return _Call("GetRecords", EncString, AuthData, AppName, AppVersion, TableName, LastSyncTableID, Options, FunctionOptions);
        }

        [SoapRpcMethod(NS + "#InsertRecords", RequestNamespace = NS, ResponseNamespace = NS)]
        [return: SoapElement("return")]
        public string InsertRecords(string EncString, string AuthData, string AppName, string AppVersion, string TableName, string Data, string DataFormat, bool ModifyIfExists, string FunctionOptions)
        {
            return _Call("InsertRecords", EncString, AuthData, AppName, AppVersion, TableName, Data, DataFormat, ModifyIfExists, FunctionOptions);
        }

        [SoapRpcMethod(NS + "#UpdateRecords", RequestNamespace = NS, ResponseNamespace = NS)]
        [return: SoapElement("return")]
        public string UpdateRecords(string EncString, string AuthData, string AppName, string AppVersion, string TableName, string Data, string DataFormat, string FunctionOptions)
        {
            return _Call("UpdateRecords", EncString, AuthData, AppName, AppVersion, TableName, Data, DataFormat, FunctionOptions);
        }

        [SoapRpcMethod(NS + "#DeleteRecords", RequestNamespace = NS, ResponseNamespace = NS)]
        [return: SoapElement("return")]
        public string DeleteRecords(string EncString, string AuthData, string AppName, string AppVersion, string TableName, string Data, string DataFormat, string FunctionOptions)
        {
            return _Call("DeleteRecords", EncString, AuthData, AppName, AppVersion, TableName, Data, DataFormat, FunctionOptions);
        }

        [SoapRpcMethod(NS + "#UploadFile", RequestNamespace = NS, ResponseNamespace = NS)]
        [return: SoapElement("return")]
        public string UploadFile(string EncString, string AuthData, string AppName, string AppVersion, string FileConfigID, string FileName, string Data, string FileData, string OtherJSONData, string FunctionOptions)
        {
            return _Call("UploadFile", EncString, AuthData, AppName, AppVersion, FileConfigID, FileName, Data, FileData, OtherJSONData, FunctionOptions);
        }

        [SoapRpcMethod(NS + "#DownloadFile", RequestNamespace = NS, ResponseNamespace = NS)]
        [return: SoapElement("return")]
        public string DownloadFile(string EncString, string AuthData, string AppName, string AppVersion, string FileConfigID, string FileName, string Data, string OtherJSONData, string FunctionOptions)
        {
            return _Call("DownloadFile", EncString, AuthData, AppName, AppVersion, FileConfigID, FileName, Data, OtherJSONData, FunctionOptions);
        }

        [SoapRpcMethod(NS + "#GetListOfFiles", RequestNamespace = NS, ResponseNamespace = NS)]
        [return: SoapElement("return")]
        public string GetListOfFiles(string EncString, string AuthData, string AppName, string AppVersion, string FileConfigID, string Data, string FunctionOptions)
        {
            return _Call("GetListOfFiles", EncString, AuthData, AppName, AppVersion, FileConfigID, Data, FunctionOptions);
        }

        [SoapRpcMethod(NS + "#DeleteFile", RequestNamespace = NS, ResponseNamespace = NS)]
        [return: SoapElement("return")]
        public string DeleteFile(string EncString, string AuthData, string AppName, string AppVersion, string FileConfigID, string FileName, string Data, string FunctionOptions)
        {
            return _Call("DeleteFile", EncString, AuthData, AppName, AppVersion, FileConfigID, FileName, Data, FunctionOptions);
        }

        [SoapRpcMethod(NS + "#FileExists", RequestNamespace = NS, ResponseNamespace = NS)]
        [return: SoapElement("return")]
        public string FileExists(string EncString, string AuthData, string AppName, string AppVersion, string FileConfigID, string FileName, string Data, string FunctionOptions)
        {
            return _Call("FileExists", EncString, AuthData, AppName, AppVersion, FileConfigID, FileName, Data, FunctionOptions);
        }

        [SoapRpcMethod(NS + "#GetWSVersion", RequestNamespace = NS, ResponseNamespace = NS)]
        [return: SoapElement("return")]
        public string GetWSVersion()
        {
            return _Call("GetWSVersion");
        }

        public void GetWSVersionAsync()
        {
            GetWSVersionAsync(null);
        }

        public void GetWSVersionAsync(object userState)
        {
            if (_GetWSVersionOperationCompleted == null)
                _GetWSVersionOperationCompleted = new SendOrPostCallback(_OnGetWSVersionOperationCompleted);
            InvokeAsync("GetWSVersion", new object[0], _GetWSVersionOperationCompleted, userState);
        }

        private void _OnGetWSVersionOperationCompleted(object arg)
        {
            InvokeCompletedEventArgs e = (InvokeCompletedEventArgs)arg;
            GetWSVersionCompleted?.Invoke(this, new GetWSVersionCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
        }

        [SoapRpcMethod(NS + "#GetErrorMessage", RequestNamespace = NS, ResponseNamespace = NS)]
        [return: SoapElement("return")]
        public string GetErrorMessage(string ErrorNumber, string Language, string FunctionOptions)
        {
            return _Call("GetErrorMessage", ErrorNumber, Language, FunctionOptions);
        }

        [SoapRpcMethod(NS + "#GetErrorMessageList", RequestNamespace = NS, ResponseNamespace = NS)]
        [return: SoapElement("return")]
        public string GetErrorMessageList(string Language, string FunctionOptions)
        {
            return _Call("GetErrorMessageList", Language, FunctionOptions);
        }

        [SoapRpcMethod(NS + "#GetCCNUserAppConfig", RequestNamespace = NS, ResponseNamespace = NS)]
        [return: SoapElement("return")]
        public string GetCCNUserAppConfig(string App, string User, bool FullConfig, string FunctionOptions)
        {
            return _Call("GetCCNUserAppConfig", App, User, FullConfig, FunctionOptions);
        }

        [SoapRpcMethod(NS + "#DorraTroFunction", RequestNamespace = NS, ResponseNamespace = NS)]
        [return: SoapElement("return")]
        public string DorraTroFunction(string FunctionName, string Parameters)
        {
            return _Call("DorraTroFunction", FunctionName, Parameters);
        }
    }

    public delegate void GetWSVersionCompletedEventHandler(object sender, GetWSVersionCompletedEventArgs e);

    public class GetWSVersionCompletedEventArgs : AsyncCompletedEventArgs
    {
        private readonly object[] _Results;

        internal GetWSVersionCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState)
            : base(exception, cancelled, userState)
        {
            _Results = results;
        }

        public string Result
        {
            get
            {
                RaiseExceptionIfNecessary();
                return (string)_Results[0];
            }
        }
    }
}
