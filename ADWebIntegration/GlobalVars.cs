using System.Collections.Generic;
using System.Reflection;

namespace ADWebIntegration
{
    /// <summary>
    /// State shared by the windows and the worker thread of the launcher.
    /// </summary>
    public static class GlobalVars
    {
        public static ElementoBindingClass ElementoBinding = new ElementoBindingClass();
        public static ModoAppEnum ModoApp = ModoAppEnum.SinArgumentos;
        public static string ArgumentoApp = "";
        /// <summary>
        /// False once SetValidezArgumento has reported an error about the argument.
        /// </summary>
        public static bool ArgumentoValido = true;
        public static Assembly CurrentAssembly;
        /// <summary>
        /// The embedded libraries by key: JSON, AXBASIC (ZensaLor) and CS (SoldeDor).
        /// </summary>
        public static Dictionary<string, Assembly> ResourceAssemblies = new Dictionary<string, Assembly>();
        /// <summary>
        /// The modules of Modules.adfass by their ID.
        /// </summary>
        public static Dictionary<string, ElementoEnsamblado> EnsambladosCargados = new Dictionary<string, ElementoEnsamblado>();
    }
}
