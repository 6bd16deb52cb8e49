using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Reflection;
using System.Text;
using System.Xml;
using System.Xml.Serialization;

namespace ADWebIntegration
{
    /// <summary>
    /// Modules.adfass (the modules XML that MainWindow builds, GZip-packed) and the instruction
    /// list (Base64 of UTF-8 XML of a List&lt;ClaseInstrucciones&gt;).
    /// </summary>
    public static class Utils
    {
        /// <summary>
        /// The modules XML, or null when the file is missing or can't be read.
        /// </summary>
        public static XmlDocument GetUnpackagedModuleFile(string ruta)
        {
            try
            {
                using (FileStream fs = File.OpenRead(ruta))
                using (GZipStream gz = new GZipStream(fs, CompressionMode.Decompress))
                {
                    XmlDocument doc = new XmlDocument();
                    doc.Load(gz);
                    return doc;
                }
            }
            catch (Exception)
            {
                return null;
            }
        }

        public static void PackXML(XmlDocument doc, string ruta)
        {
            using (FileStream fs = File.Create(ruta))
            using (GZipStream gz = new GZipStream(fs, CompressionMode.Compress))
            {
                doc.Save(gz);
            }
        }

        /// <summary>
        /// Each Ensamblado of the file, its Data loaded as an assembly, by its Nombre.
        /// </summary>
        public static Dictionary<string, ElementoEnsamblado> UnPackageFile(string ruta)
        {
            Dictionary<string, ElementoEnsamblado> ensamblados = new Dictionary<string, ElementoEnsamblado>();
            XmlDocument doc = GetUnpackagedModuleFile(ruta);
            if (doc != null)
            {
                foreach (XmlNode nodo in doc.SelectNodes("Ensamblados/Ensamblado"))
                {
                    ElementoEnsamblado elemento = new ElementoEnsamblado
                    {
                        ID = nodo.SelectSingleNode("Nombre").InnerText,
                        Clase = nodo.SelectSingleNode("DefaultClass").InnerText,
                        Metodo = nodo.SelectSingleNode("DefaultMethod").InnerText,
                        Ruta = ruta,
                        Ensamblado = Assembly.Load(Convert.FromBase64String(nodo.SelectSingleNode("Data").InnerText))
                    };
                    ensamblados[elemento.ID] = elemento;
                }
            }
            return ensamblados;
        }

        public static List<ClaseInstrucciones> CargarInstrucciones(string contenido)
        {
            string xml = Encoding.UTF8.GetString(Convert.FromBase64String(contenido.Trim()));
            using (StringReader lector = new StringReader(xml))
            {
                return (List<ClaseInstrucciones>)new XmlSerializer(typeof(List<ClaseInstrucciones>)).Deserialize(lector);
            }
        }
    }
}
