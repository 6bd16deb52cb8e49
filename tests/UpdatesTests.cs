using System;
using System.IO;
using System.Linq;
using SoldeDor;
using Xunit;
using ZensaLor.Classes;

namespace SyncCloud.Tests
{
	public class UpdatesTests : IDisposable
	{
		private readonly string _Dir = Path.Combine(Path.GetTempPath(), "synccloud-" + Guid.NewGuid().ToString("N"));
		private readonly byte[] _V1 = new byte[700000];
		private readonly byte[] _V2 = new byte[300];

		public UpdatesTests()
		{
			Directory.CreateDirectory(_Dir);
			new Random(1).NextBytes(_V1);
			new Random(2).NextBytes(_V2);
		}

		public void Dispose()
		{
			Directory.Delete(_Dir, true);
		}

		private string Ruta(string nombre, byte[] contenido = null)
		{
			string r = Path.Combine(_Dir, nombre);
			if (contenido != null) File.WriteAllBytes(r, contenido);
			return r;
		}

		/// <summary>
		/// App 1.0.0.0 and 2.0.0.0 (beta); module Firma 1.0.0.0 and 1.1.0.0, from a path, a FileInfo and a stream.
		/// </summary>
		private static void Subir(Entorno e, string ruta, byte[] v2)
		{
			Assert.Equal(0, e.Cliente.UploadAppUpdate(ruta, "Demo", new Version(1, 0, 0, 0), UpdatesFileTypesEnum.Comprimido).ErrorCode);
			Assert.Equal(0, e.Cliente.UploadAppUpdate(new MemoryStream(v2), "Demo", new Version(2, 0, 0, 0), UpdatesFileTypesEnum.Normal, ".exe", true, "info", "cambios", "beta").ErrorCode);
			Assert.Equal(0, e.Cliente.UploadAppModuleUpdate(new FileInfo(ruta), "Demo", "Firma", new Version(1, 0, 0, 0)).ErrorCode);
			Assert.Equal(0, e.Cliente.UploadAppModuleUpdate(new MemoryStream(v2), "Demo", "Firma", new Version(1, 1, 0, 0), UpdatesFileTypesEnum.Normal, ".dll", false, "i", "c", "d").ErrorCode);
		}

		[Fact]
		public void UploadAppUpdates_KeepEachVersionWithItsDetails()
		{
			using (var e = new Entorno())
			{
				Subir(e, Ruta("v1.zip", _V1), _V2);
				var versiones = e.Servidor.Servicio.Versiones;
				Assert.Equal(4, versiones.Count);
				Assert.Equal(_V1, versiones[0].Contenido);
				Assert.Equal("ZIP", versiones[0].TipoFichero);
				var beta = versiones[1];
				Assert.True(beta.Beta);
				Assert.Equal(new[] { ".exe", "info", "cambios", "beta" }, new[] { beta.Extension, beta.UpdateInfo, beta.ChangeLog, beta.Description });
				Assert.Equal(_V2, beta.Contenido);
			}
		}

		[Fact]
		public void VersionQueries_NewestAboveLocal_BetasOnlyWhenAsked()
		{
			using (var e = new Entorno())
			{
				Subir(e, Ruta("v1.zip", _V1), _V2);

				Assert.Equal(new[] { "1.0.0.0" }, e.Cliente.GetAllAppVersions("Demo", false).Versiones.Select(v => v.GetVersion().ToString()));
				Assert.Equal(new[] { "2.0.0.0", "1.0.0.0" }, e.Cliente.GetAllAppVersions("Demo", true).Versiones.Select(v => v.GetVersion().ToString()));
				Assert.Equal(new[] { "1.1.0.0", "1.0.0.0" }, e.Cliente.GetAllAppModuleVersions("Demo", "Firma", new Version(1, 0), false).Versiones.Select(v => v.GetVersion().ToString()));
				var modulos = e.Cliente.GetAllAppModules("Demo", new Version(1, 0, 0, 0), false).Modulos;
				Assert.Equal("1.1.0.0", modulos.Single().Value.GetVersion().ToString());

				Assert.Equal(ConstantesCS.CS_ERR_GET_UNKNOWN, e.Cliente.GetLastAppVersionInfo("Demo", new Version(1, 0), false).ErrorCode);
				var beta = e.Cliente.GetLastAppVersionInfo("Demo", new Version(1, 0), true);
				Assert.Equal(0, beta.ErrorCode);
				Assert.True(beta.VersionInfo.IsBetaVersion);
				Assert.Equal(new Version(2, 0, 0, 0), beta.VersionInfo.GetVersion());
				Assert.Equal(new Version(1, 1, 0, 0), e.Cliente.GetLastAppModuleVersionInfo("Demo", "Firma", new Version(1, 0, 0, 0), new Version(1, 0), false).VersionInfo.GetVersion());
				Assert.NotEqual(0, e.Cliente.GetLastAppModuleVersionInfo("Demo", "Firma", new Version(1, 1, 0, 0), new Version(1, 0), false).ErrorCode);

				// A null version is "not installed": the newest one is found.
				Assert.Equal(new Version(1, 0, 0, 0), e.Cliente.GetLastAppVersionInfo("Demo", null, false).VersionInfo.GetVersion());
				Assert.Equal(new Version(1, 1, 0, 0), e.Cliente.GetLastAppModuleVersionInfo("Demo", "Firma", null, null, false).VersionInfo.GetVersion());
			}
		}

		[Fact]
		public void DownloadUpdates_ExactAndLast_ToPathFileInfoAndStream()
		{
			using (var e = new Entorno())
			{
				Subir(e, Ruta("v1.zip", _V1), _V2);

				Assert.Equal(0, e.Cliente.DownloadAppUpdate(Ruta("a.zip"), "Demo", new Version(1, 0, 0, 0)).ErrorCode);
				Assert.Equal(_V1, File.ReadAllBytes(Ruta("a.zip")));
				Assert.Equal(0, e.Cliente.DownloadAppModuleUpdate(new FileInfo(Ruta("m.dll")), "Demo", "Firma", new Version(1, 0, 0, 0)).ErrorCode);
				Assert.Equal(_V1, File.ReadAllBytes(Ruta("m.dll")));

				var ms = new MemoryStream();
				var ultima = e.Cliente.DownloadLastAppUpdate(ms, "Demo", new Version(1, 0), true);
				Assert.Equal(0, ultima.ErrorCode);
				Assert.Equal(_V2, ms.ToArray());
				Assert.Equal(0, e.Cliente.DownloadLastAppModuleUpdate(Ruta("m2.dll"), "Demo", "Firma", new Version(1, 0, 0, 0), new Version(1, 0)).ErrorCode);
				Assert.Equal(_V2, File.ReadAllBytes(Ruta("m2.dll")));

				var v = e.Servidor.Servicio.Versiones;
				Assert.Equal(new[] { 1, 1, 1, 1 }, v.Select(x => x.Descargas));
			}
		}

		[Fact]
		public void DownloadUpdates_UnknownVersionAndNoNewerVersion()
		{
			using (var e = new Entorno())
			{
				Subir(e, Ruta("v1.zip", _V1), _V2);
				Assert.Equal(ConstantesCS.CS_ERR_GET_UNKNOWN, e.Cliente.DownloadAppUpdate(new MemoryStream(), "Demo", new Version(9, 0, 0, 0)).ErrorCode);
				Assert.Equal(ConstantesCS.CS_ERR_GET_UNKNOWN, e.Cliente.DownloadAppUpdate(new MemoryStream(), "Demo", new Version(2, 0, 0, 0), false).ErrorCode);
				var ninguna = e.Cliente.DownloadLastAppUpdate(Ruta("x.zip"), "Demo", new Version(1, 0, 0, 0));
				Assert.Equal(ConstantesCS.CS_ERR_GET_UNKNOWN, ninguna.ErrorCode);
				Assert.False(File.Exists(Ruta("x.zip")));
			}
		}
	}
}
