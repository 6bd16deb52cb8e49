using System.IO;

namespace ADWebIntegration
{
    /// <summary>
    /// The libraries the build embeds in the exe (see ADWebIntegration.csproj), as bytes.
    /// </summary>
    internal static class ExternalDLLs
    {
        internal static byte[] Newtonsoft_Json { get { return _Leer("Newtonsoft.Json.dll"); } }
        internal static byte[] ZensaLor { get { return _Leer("ZensaLor.dll"); } }
        internal static byte[] SoldeDor { get { return _Leer("SoldeDor.dll"); } }

        private static byte[] _Leer(string nombre)
        {
            using (Stream recurso = typeof(ExternalDLLs).Assembly.GetManifestResourceStream("ExternalDLLs." + nombre))
            using (MemoryStream ms = new MemoryStream())
            {
                recurso.CopyTo(ms);
                return ms.ToArray();
            }
        }
    }
}
