using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;
using ADWebIntegration;
using Xunit;

namespace SyncCloud.Tests
{
	/// <summary>
	/// The launcher's file formats (its WPF windows do not run here).
	/// </summary>
	public class LauncherTests
	{
		[Fact]
		public void CargarInstrucciones_ReadsNestedInstructionsFromBase64Xml()
		{
			string xml = "<ArrayOfClaseInstrucciones><ClaseInstrucciones><IDEnsamblado>Firma</IDEnsamblado><NombreClase>Firmador</NombreClase>"
				+ "<MetodoALlamar>Firmar</MetodoALlamar><Argumentos><string>a.pdf</string><string>ñ</string></Argumentos>"
				+ "<InstruccionesConErrores><ClaseInstrucciones><IDEnsamblado>Firma</IDEnsamblado><MetodoALlamar>Avisar</MetodoALlamar></ClaseInstrucciones></InstruccionesConErrores>"
				+ "</ClaseInstrucciones></ArrayOfClaseInstrucciones>";

			var lista = Utils.CargarInstrucciones(Convert.ToBase64String(Encoding.UTF8.GetBytes(xml)));

			var i = lista.Single();
			Assert.Equal(new[] { "Firma", "Firmador", "Firmar" }, new[] { i.IDEnsamblado, i.NombreClase, i.MetodoALlamar });
			Assert.Equal(new[] { "a.pdf", "ñ" }, i.Argumentos);
			Assert.Empty(i.InstruccionesSinErrores);
			Assert.Equal("Avisar", i.InstruccionesConErrores.Single().MetodoALlamar);
		}

		[Fact]
		public void ModulesFile_PackedAndUnpackedLoadsEachModule()
		{
			string ruta = Path.GetTempFileName();
			try
			{
				Assert.Null(Utils.GetUnpackagedModuleFile(ruta));
				var doc = new XmlDocument();
				doc.LoadXml("<Ensamblados><Ensamblado><Nombre>Zensa</Nombre><DefaultClass>C</DefaultClass><DefaultMethod>M</DefaultMethod><Data>"
					+ Convert.ToBase64String(File.ReadAllBytes(typeof(ZensaLor.Classes.ConstantesCS).Assembly.Location)) + "</Data></Ensamblado></Ensamblados>");
				Utils.PackXML(doc, ruta);

				var modulos = Utils.UnPackageFile(ruta);

				var m = modulos["Zensa"];
				Assert.Equal(new[] { "C", "M", ruta }, new[] { m.Clase, m.Metodo, m.Ruta });
				Assert.Equal("ZensaLor", m.Ensamblado.GetName().Name);
			}
			finally
			{
				File.Delete(ruta);
			}
		}
	}
}
