// Stand-in for the sync web service (a PHP SOAP service that can't be had here), for tests, the
// examples and local runs: an HttpListener on 127.0.0.1 that answers the rpc/encoded SOAP requests
// of SoldeDor.CS_WS.DorraTroWebService. State lives in memory, started from Datos.json.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Security;
using System.Text;
using System.Threading;
using System.Xml;

namespace SyncService
{
    /// <summary>
    /// Servidor HTTP del servicio: lee el sobre SOAP, pasa la operación y sus parámetros a
    /// Servicio y devuelve su texto en la respuesta rpc/encoded.
    /// </summary>
    public class ServidorSync : IDisposable
    {
        private const string SoapNS = "http://schemas.xmlsoap.org/soap/envelope/";

        private readonly HttpListener _Listener = new HttpListener();

        public Servicio Servicio { get; private set; }
        public string Url { get; private set; }

        public ServidorSync(int puerto, string ficheroDatos)
        {
            Servicio = new Servicio(ficheroDatos);
            Url = "http://127.0.0.1:" + puerto + "/sync_wsDB.php";
            _Listener.Prefixes.Add("http://127.0.0.1:" + puerto + "/");
        }

        public void Start()
        {
            _Listener.Start();
            new Thread(_Escuchar) { IsBackground = true }.Start();
        }

        public void Dispose()
        {
            _Listener.Close();
        }

        private void _Escuchar()
        {
            while (_Listener.IsListening)
            {
                HttpListenerContext ctx;
                try { ctx = _Listener.GetContext(); }
                catch (Exception) { return; }
                ThreadPool.QueueUserWorkItem(_ => _Atender(ctx));
            }
        }

        private void _Atender(HttpListenerContext ctx)
        {
            string operacion = "";
            string cuerpo;
            int estado = 200;
            try
            {
                XmlDocument doc = new XmlDocument();
                doc.Load(ctx.Request.InputStream);
                XmlElement op = null;
                foreach (XmlNode n in doc.GetElementsByTagName("Body", SoapNS)[0].ChildNodes)
                    if (n is XmlElement) { op = (XmlElement)n; break; }
                operacion = op.LocalName;
                var parametros = new Dictionary<string, string>();
                foreach (XmlNode n in op.ChildNodes)
                    if (n is XmlElement) parametros[n.LocalName] = n.InnerText;
                string resultado = Servicio.Ejecutar(operacion, parametros);
                cuerpo = "<tns:" + operacion + "Response xmlns:tns=\"urn:DorraTroWebService\"><return xsi:type=\"xsd:string\">"
                    + SecurityElement.Escape(resultado) + "</return></tns:" + operacion + "Response>";
            }
            catch (Exception ex)
            {
                estado = 500;
                cuerpo = "<soap:Fault><faultcode>soap:Server</faultcode><faultstring>" + SecurityElement.Escape(ex.Message) + "</faultstring></soap:Fault>";
            }
            byte[] bytes = Encoding.UTF8.GetBytes("<?xml version=\"1.0\" encoding=\"utf-8\"?><soap:Envelope xmlns:soap=\"" + SoapNS
                + "\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\">"
                + "<soap:Body soap:encodingStyle=\"http://schemas.xmlsoap.org/soap/encoding/\">" + cuerpo + "</soap:Body></soap:Envelope>");
            try
            {
                ctx.Response.StatusCode = estado;
                ctx.Response.ContentType = "text/xml; charset=utf-8";
                ctx.Response.ContentLength64 = bytes.Length;
                ctx.Response.OutputStream.Write(bytes, 0, bytes.Length);
                ctx.Response.Close();
            }
            catch (Exception)
            {
                // El cliente o el servidor ya cerraron la conexión.
            }
        }
    }

    public static class Program
    {
        /// <summary>
        /// SyncService.exe PUERTO [Datos.json]
        /// </summary>
        public static int Main(string[] args)
        {
            if (args.Length < 1)
            {
                Console.Error.WriteLine("uso: mono SyncService.exe PUERTO [Datos.json]");
                return 2;
            }
            string datos = args.Length > 1 ? args[1] : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Datos.json");
            var servidor = new ServidorSync(int.Parse(args[0]), datos);
            servidor.Start();
            Console.WriteLine("Servicio de sincronización (stand-in) en " + servidor.Url);
            Thread.Sleep(Timeout.Infinite);
            return 0;
        }
    }
}
