using System.Collections.Generic;

namespace ADWebIntegration
{
    /// <summary>
    /// One instruction: call the static method MetodoALlamar of the class NombreClase in the
    /// module IDEnsamblado with Argumentos, then run the success or the error list.
    /// </summary>
    public class ClaseInstrucciones
    {
        public string IDEnsamblado { get; set; } = "";
        public string NombreClase { get; set; } = "";
        public string MetodoALlamar { get; set; } = "";
        public string Descripcion { get; set; } = "";
        public List<string> Argumentos { get; set; } = new List<string>();
        public List<ClaseInstrucciones> InstruccionesSinErrores { get; set; } = new List<ClaseInstrucciones>();
        public List<ClaseInstrucciones> InstruccionesConErrores { get; set; } = new List<ClaseInstrucciones>();
    }
}
