using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using SoldeDor;
using SyncService;

namespace SyncCloud.Tests
{
	/// <summary>
	/// A fresh stand-in service on a free loopback port, and a TSyncCloud for the Demo app logged in as ana.
	/// </summary>
	public sealed class Entorno : IDisposable
	{
		public ServidorSync Servidor { get; }
		public TSyncCloud Cliente { get; }

		public Entorno(bool cifrar = true)
		{
			var l = new TcpListener(IPAddress.Loopback, 0);
			l.Start();
			int puerto = ((IPEndPoint)l.LocalEndpoint).Port;
			l.Stop();
			Servidor = new ServidorSync(puerto, Path.Combine(Path.GetDirectoryName(typeof(Entorno).Assembly.Location), "Datos.json"));
			Servidor.Start();
			Cliente = new TSyncCloud
			{
				AppName = "Demo", AppVersion = "1.0.0.0", UserName = "ana", UserPass = "secreto",
				AppEncryptKey = "DemoAppKey123456", AppEncryptIV = "DemoAppIV1234567", MustEncryptData = cifrar,
				WSUrl = Servidor.Url
			};
		}

		public void Dispose()
		{
			Cliente.Dispose();
			Servidor.Dispose();
		}
	}
}
