using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;

namespace ADWebIntegration
{
    /// <summary>
    /// Reflection over the embedded libraries (GlobalVars.ResourceAssemblies), whose results expose
    /// their members as fields, and the start of updates and modules.
    /// </summary>
    public static class GlobalFunctions
    {
        public static Type GetResourceType(string key, string typeName)
        {
            return GlobalVars.ResourceAssemblies[key].GetType(typeName, true);
        }

        public static object GetResourceTypeInstance(Type tipo)
        {
            return Activator.CreateInstance(tipo);
        }

        public static MethodInfo GetResourceTypeMethod(Type tipo, string nombre)
        {
            return tipo.GetMethod(nombre);
        }

        public static MethodInfo GetResourceTypeMethod(Type tipo, string nombre, Type[] parametros)
        {
            return tipo.GetMethod(nombre, parametros);
        }

        public static object GetValueOfResourceTypeValue(object objeto, string campo)
        {
            return objeto.GetType().GetField(campo).GetValue(objeto);
        }

        public static T GetValueOfResourceTypeValue<T>(object objeto, string campo)
        {
            return (T)GetValueOfResourceTypeValue(objeto, campo);
        }

        /// <summary>
        /// Starts ADWebIntegrationUpdater.exe, beside the program, with the downloaded update and
        /// the program's path, so that it replaces the program once it has closed.
        /// </summary>
        public static void SetUpdateProcess(string ruta_update)
        {
            string programa = GlobalVars.CurrentAssembly.Location;
            string actualizador = Path.Combine(Path.GetDirectoryName(programa), "ADWebIntegrationUpdater.exe");
            Process.Start(actualizador, "\"" + ruta_update + "\" \"" + programa + "\"");
        }

        /// <summary>
        /// Loads the modules of Modules.adfass, beside the program.
        /// </summary>
        public static void LoadAssemblies()
        {
            GlobalVars.EnsambladosCargados = Utils.UnPackageFile(AppDomain.CurrentDomain.BaseDirectory + "Modules.adfass");
        }
    }
}
