using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Xunit;
using ZensaLor.Classes;
using ZensaLor.CSEventArgs;

namespace SyncCloud.Tests
{
	public class FilesTests : IDisposable
	{
		private readonly string _Dir = Path.Combine(Path.GetTempPath(), "synccloud-" + Guid.NewGuid().ToString("N"));
		private readonly Dictionary<string, string> _Datos = new Dictionary<string, string> { { "Titulo", "Contrato" } };

		public FilesTests()
		{
			Directory.CreateDirectory(_Dir);
		}

		public void Dispose()
		{
			Directory.Delete(_Dir, true);
		}

		/// <summary>
		/// A file bigger than two parts of 512 KiB.
		/// </summary>
		private string Fichero(string nombre, int tam = 1200000)
		{
			var bytes = new byte[tam];
			new Random(tam).NextBytes(bytes);
			string ruta = Path.Combine(_Dir, nombre);
			File.WriteAllBytes(ruta, bytes);
			return ruta;
		}

		[Fact]
		public void UploadFile_PathFileInfoAndStream_InParts()
		{
			using (var e = new Entorno())
			{
				string ruta = Fichero("a.bin");
				var progreso = new List<CSFileTransferProgressArguments>();
				e.Cliente.OnCSFileUploadProgress += (s, a) => progreso.Add(a);

				var r1 = e.Cliente.UploadFile(ruta, "docs", _Datos);
				var r2 = e.Cliente.UploadFile(new FileInfo(ruta), "docs", "b.bin", _Datos);
				var r3 = e.Cliente.UploadFile(new MemoryStream(File.ReadAllBytes(ruta)), "docs", "c.bin", _Datos);

				foreach (var r in new[] { r1, r2, r3 })
				{
					Assert.Equal(0, r.ErrorCode);
					Assert.True(r.Finished);
				}
				Assert.Equal(new[] { 1, 2, 3 }, progreso.Take(3).Select(p => p.FilePart));
				Assert.Equal(new long[] { 524288, 524288, 151424 }, progreso.Take(3).Select(p => p.CurrentFilePacketSize));
				var guardados = e.Servidor.Servicio.Ficheros["Demo/docs"];
				Assert.Equal(File.ReadAllBytes(ruta), guardados["a.bin"].Contenido);
				Assert.Equal(File.ReadAllBytes(ruta), guardados["c.bin"].Contenido);
			}
		}

		[Fact]
		public void UploadFile_IntoATable_ReturnsTheSavedRecord()
		{
			using (var e = new Entorno())
			{
				var r = e.Cliente.UploadFile(new FileInfo(Fichero("contrato.pdf", 10)), "docs", "contrato.pdf", _Datos, false, "Documentos", "FicheroID",
					ConstantesCS.ModoNombreFichero.nada, "Mime", ConstantesCS.ModoAccionFicheros.Download, "Acciones", "");

				Assert.Equal(0, r.ErrorCode);
				Assert.Equal("1", r.RegFileID);
				Assert.Equal(r.FileID, r.DatosGuardadosEnTabla["FicheroID"]);
				Assert.Equal("application/pdf", r.DatosGuardadosEnTabla["Mime"]);
				Assert.Equal("Download", r.DatosGuardadosEnTabla["Acciones"]);
				Assert.Equal("Contrato", e.Cliente.GetData("Documentos", "0").Valores[0]["Titulo"]);
			}
		}

		[Fact]
		public void UploadFile_ShaCheckFailsWhenTheLocalFileChanges_AndAMissingFileIsReported()
		{
			using (var e = new Entorno())
			{
				string ruta = Fichero("a.bin", 100);
				string borrado = Fichero("b.bin", 100);
				e.Cliente.OnCSFileUploadFinish += (s, a) =>
				{
					if (a.FileName == "b.bin") { File.Delete(borrado); return; }
					File.Move(ruta, ruta + ".subido");
					File.WriteAllText(ruta, "otro");
				};

				var r = e.Cliente.UploadFile(ruta, "docs", _Datos);
				Assert.Equal(-1, r.ErrorCode);
				Assert.Equal("La suma SHA del fichero no coincide con la que ha devuelto el servidor", r.ErrorMessage);
				// The file can't be read again for its SHA.
				Assert.Equal(-1, e.Cliente.UploadFile(borrado, "docs", _Datos).ErrorCode);

				Assert.Equal("El fichero especificado no existe", e.Cliente.UploadFile(Path.Combine(_Dir, "no.bin"), "docs", _Datos).ErrorMessage);
			}
		}

		[Fact]
		public void DownloadFile_PathFileInfoAndStream_InParts()
		{
			using (var e = new Entorno())
			{
				string ruta = Fichero("a.txt");
				e.Cliente.UploadFile(ruta, "docs", _Datos);
				var progreso = new List<CSFileTransferProgressArguments>();
				e.Cliente.OnCSFileDownloadProgress += (s, a) => progreso.Add(a);

				string destino = Path.Combine(_Dir, "bajado.txt");
				var r1 = e.Cliente.DownloadFile(destino, "docs", "a.txt", _Datos, true);
				Assert.Equal(0, r1.ErrorCode);
				Assert.Equal(1200000, r1.Size);
				Assert.Equal("text/plain", r1.Mime);
				Assert.Equal(File.ReadAllBytes(ruta), File.ReadAllBytes(destino));
				Assert.Equal(new[] { 1, 2, 3 }, progreso.Select(p => p.FilePart));
				Assert.True(e.Servidor.Servicio.Ficheros["Demo/docs"]["a.txt"].DescargaOK);

				var r2 = e.Cliente.DownloadFile(new FileInfo(Path.Combine(_Dir, "a.txt")), "docs", _Datos, false, 100000L);
				Assert.Equal(0, r2.ErrorCode);
				Assert.Equal(12, progreso.Count - 3);

				var ms = new MemoryStream();
				Assert.Equal(0, e.Cliente.DownloadFile(ms, "docs", "a.txt", _Datos).ErrorCode);
				Assert.Equal(File.ReadAllBytes(ruta), ms.ToArray());
				Assert.Equal(3, e.Servidor.Servicio.Ficheros["Demo/docs"]["a.txt"].Descargas);
			}
		}

		[Fact]
		public void DownloadFile_OverAnOldFile_ShaMismatchAndMissingFile()
		{
			using (var e = new Entorno())
			{
				string ruta = Fichero("a.bin", 100);
				e.Cliente.UploadFile(ruta, "docs", _Datos);
				string destino = Fichero("viejo.bin", 300);

				Assert.Equal(0, e.Cliente.DownloadFile(destino, "docs", "a.bin", _Datos).ErrorCode);
				Assert.Equal(File.ReadAllBytes(ruta), File.ReadAllBytes(destino));

				e.Servidor.Servicio.Ficheros["Demo/docs"]["a.bin"].Contenido = new byte[] { 1, 2, 3 };
				var r = e.Cliente.DownloadFile(destino, "docs", "a.bin", _Datos);
				Assert.Equal(-1, r.ErrorCode);
				Assert.Equal("La suma SHA no coincide entre el fichero descargado y el del servidor", r.ErrorMessage);

				Assert.Equal(ConstantesCS.CS_ERR_GET_UNKNOWN, e.Cliente.DownloadFile(new MemoryStream(), "docs", "no.bin", _Datos).ErrorCode);
			}
		}

		[Fact]
		public void ListExistsAndDelete()
		{
			using (var e = new Entorno())
			{
				e.Cliente.UploadFile(Fichero("a.bin", 10), "docs", _Datos);
				e.Cliente.UploadFile(Fichero("b.bin", 20), "docs", new Dictionary<string, string> { { "Titulo", "Otro" } });

				Assert.Equal(new[] { "a.bin", "b.bin" }, e.Cliente.GetListOfFiles("docs", new Dictionary<string, object>()).ListaFicheros.Select(f => f.Name));
				var lista = e.Cliente.GetListOfFiles("docs", new Dictionary<string, object> { { "Titulo", "Otro" } }).ListaFicheros;
				Assert.Equal(20, lista.Single().Size);

				Assert.True(e.Cliente.FileExists("docs", "a.bin", new Dictionary<string, object>()).Existe);
				Assert.Equal(0, e.Cliente.DeleteFile("docs", "a.bin", new Dictionary<string, object>()).ErrorCode);
				Assert.False(e.Cliente.FileExists("docs", "a.bin", new Dictionary<string, object>()).Existe);
				Assert.Equal(ConstantesCS.CS_ERR_GET_UNKNOWN, e.Cliente.DeleteFile("docs", "a.bin", new Dictionary<string, object>()).ErrorCode);
				e.Cliente.ThrowExceptions = true;
				Assert.Equal(ConstantesCS.CS_ERR_GET_UNKNOWN, Assert.Throws<WSOperationException>(() => e.Cliente.DeleteFile("docs", "a.bin", new Dictionary<string, object>())).CSErrorCode);
			}
		}
	}
}
