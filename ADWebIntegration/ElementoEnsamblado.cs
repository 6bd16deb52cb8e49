using System.Reflection;

namespace ADWebIntegration
{
    /// <summary>
    /// A module of Modules.adfass: its ID, default class and method, the file it came from and the
    /// loaded assembly.
    /// </summary>
    public class ElementoEnsamblado
    {
        public string ID { get; set; } = "";
        public string Clase { get; set; } = "";
        public string Metodo { get; set; } = "";
        public string Ruta { get; set; } = "";
        public Assembly Ensamblado { get; set; }
    }
}
