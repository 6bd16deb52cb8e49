/*
 * Drives the application's startup. Once loaded, the window sets the app mode and starts a
 * background thread. That thread loads the embedded resource assemblies, checks the updater, the
 * application and then the modules for updates through reflection on a type from the "CS" resource
 * assembly. In argument mode it then unpacks the module file and turns the argument into
 * instructions that call static methods of the modules. Progress and errors reach the UI only
 * through the shared GlobalVars.ElementoBinding object. The resource assemblies must be registered
 * before any update check, because every check looks its types up by key.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Shapes;
using System.Xml;

namespace ADWebIntegration
{
    public partial class MainWindow : Window
    {
        /// <summary>
        /// InitializeComponent must run before UpdateBindings so that the named elements exist when
        /// the DataContext is assigned.
        /// </summary>
        public MainWindow()
        {
            InitializeComponent();
            UpdateBindings();
        }

        /// <summary>
        /// Assigning the same reference again raises no change in WPF, so clearing the DataContext
        /// first makes every binding re-read ElementoBinding.
        /// </summary>
        public void UpdateBindings()
        {
            this.DataContext = null;
            this.DataContext = GlobalVars.ElementoBinding;
        }

        /// <summary>
        /// A null argument leaves that text as it is, while "" clears it. Both the UI thread and
        /// the worker thread call this.
        /// </summary>
        void SetTexts(string principal, string secundario)
        {
            if (principal != null)
                GlobalVars.ElementoBinding.TextoPrincipal = principal;
            if (secundario != null)
                GlobalVars.ElementoBinding.TextoSecundario = secundario;
        }

        /// <summary>
        /// The mode is ConArgumentos only when ArgumentoApp is non-empty. The slow work runs on a
        /// separate thread so the window can show the progress texts in the meantime.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            GlobalVars.ModoApp = !string.IsNullOrEmpty(GlobalVars.ArgumentoApp) ? ModoAppEnum.ConArgumentos : ModoAppEnum.SinArgumentos;
            GlobalVars.ElementoBinding.ModoAppChanged();

            SetTexts("Cargando información...", "");

            Thread t = new Thread(_ExecuteProcess);
            t.Start();
        }

        /// <summary>
        /// The order of steps matters. The resource assemblies must be loaded before the update
        /// checks can find TSyncCloud. The resolve handler lets their dependencies bind to
        /// assemblies already in the domain. The module check runs only when no application update
        /// was downloaded.
        /// </summary>
        void _ExecuteProcess()
        {
            GlobalVars.CurrentAssembly = Assembly.GetExecutingAssembly();

            _LoadResourceAssemblies();

            //Carga el evento en caso de no poder resolver la ruta de un assembly
            AppDomain.CurrentDomain.AssemblyResolve += new ResolveEventHandler(_CurrentDomain_AssemblyResolveInit);

            _CheckUpdaterUpdates();

            // An empty string means no application update is waiting. Otherwise the value is the
            // path of the downloaded temp file.
            string dir_update = _CheckAppUpdates();
            
            if (string.IsNullOrEmpty(dir_update))
            {
                _CheckModulesUpdates();

                if (GlobalVars.ModoApp == ModoAppEnum.ConArgumentos)
                {
                    //Carga los ensamblados
                    _LoadExternalAssemblies();

                    // The external modules are loaded by now, so the generic resolve handler is
                    // detached before the instructions run. Instruction calls attach their own
                    // handler, CurrentDomain_AssemblyResolve.
                    AppDomain.CurrentDomain.AssemblyResolve -= new ResolveEventHandler(_CurrentDomain_AssemblyResolveInit);

                    //Comprueba los argumentos
                    _CheckArguments();
                }
            }
            else
            {
                AppDomain.CurrentDomain.AssemblyResolve -= new ResolveEventHandler(_CurrentDomain_AssemblyResolveInit);

                // The message box, SetUpdateProcess and Close touch the UI, so they are queued on
                // the application dispatcher instead of running on this worker thread.
                Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                {
                    bool update = true;
                    if (MessageBox.Show("Se ha encontrado y descargado una actualización del programa." + Environment.NewLine + "¿Desea aplicar dicha actualización ahora mismo?", "Actualización encontrada", MessageBoxButton.YesNo, MessageBoxImage.Question) != MessageBoxResult.Yes)
                    {
                        update = false;
                    }

                    if (update)
                    {
                        GlobalFunctions.SetUpdateProcess(dir_update);
                        this.Close();
                    }
                    else
                    {
                        // If the user declines, the downloaded package is removed. Any error while
                        // deleting is ignored so the application keeps running.
                        try
                        {
                            System.IO.File.Delete(dir_update);
                        }
                        catch
                        {
                        }
                    }
                }));
            }
        }

        /// <summary>
        /// Loads three assemblies from the contents held in ExternalDLLs and registers them under
        /// the keys "JSON", "AXBASIC" and "CS", which GetResourceType uses later. If one load
        /// fails, the rest are skipped, while those already added stay registered.
        /// </summary>
        internal static void _LoadResourceAssemblies()
        {
            try
            {
                GlobalVars.ResourceAssemblies.Add("JSON", Assembly.Load(ExternalDLLs.Newtonsoft_Json));
                GlobalVars.ResourceAssemblies.Add("AXBASIC", Assembly.Load(ExternalDLLs.ZensaLor));
                GlobalVars.ResourceAssemblies.Add("CS", Assembly.Load(ExternalDLLs.SoldeDor));
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Looks through the assemblies already loaded in this domain and returns the first whose
        /// full name matches the requested name exactly. This helps with assemblies loaded from
        /// bytes, whose dependents default probing would not find. It returns null when nothing
        /// matches, so the load fails as usual.
        /// </summary>
        internal static Assembly _CurrentDomain_AssemblyResolveInit(object sender, ResolveEventArgs args)
        {
            Assembly assembly_resolved = null;

            Assembly[] assemblies_load = AppDomain.CurrentDomain.GetAssemblies();
            bool continue_load_assembly = true;
            for (int i = 0; continue_load_assembly && (i < assemblies_load.Length); i++)
            {
                Assembly item = assemblies_load[i];

                if (args.Name.CompareTo(item.FullName) == 0)
                {
                    continue_load_assembly = false;
                    assembly_resolved = item;
                }
            }

            return assembly_resolved;
        }

        /// <summary>
        /// Asks the update service for the newest version of this assembly with beta versions off.
        /// A non-zero ErrorCode from GetLastAppVersionInfo means there is nothing to download.
        /// Otherwise the package goes to a new temp file, and its path is returned only when the
        /// download's ErrorCode is 0.
        /// </summary>
        string _CheckAppUpdates()
        {
            string ruta_update = "";

            // TSyncCloud lives in the resource assembly registered as "CS", so it is created and
            // called only through reflection helpers.
            Type tSyncCloud = GlobalFunctions.GetResourceType("CS", "SoldeDor.TSyncCloud");
            SetTexts("Comprobando actualizaciones....", "");
            object cloud = GlobalFunctions.GetResourceTypeInstance(tSyncCloud);
            GlobalFunctions.GetResourceTypeMethod(tSyncCloud, "SetUrl").Invoke(cloud, new object[] { "https://ws.updates.example/ws_db.php?wsdl" });
            var appmodulename = GlobalVars.CurrentAssembly.GetName().Name;
            var version = GlobalVars.CurrentAssembly.GetName().Version;
            bool usar_betatest = false;
            object result_version_info = GlobalFunctions.GetResourceTypeMethod(tSyncCloud, "GetLastAppVersionInfo").Invoke(cloud, new object[] { appmodulename, version, usar_betatest });
            if (GlobalFunctions.GetValueOfResourceTypeValue<int>(result_version_info, "ErrorCode") == 0)
            {
                object version_info = GlobalFunctions.GetValueOfResourceTypeValue(result_version_info, "VersionInfo");
                object result_version = GlobalFunctions.GetResourceTypeMethod(version_info.GetType(), "GetVersion").Invoke(version_info, new object[] { });
                SetTexts("Se ha encontrado una nueva actualización", "Se procederá a descargar la versión de la aplicación " + result_version.ToString());

                // GetTempFileName creates an empty file on disk, so every path that fails to
                // download deletes it again.
                string path_temp = System.IO.Path.GetTempFileName();

                // The explicit parameter types choose the four-argument DownloadLastAppUpdate
                // overload (path, module, version, beta flag). The updater check uses the
                // three-argument one.
                int result_download_update = GlobalFunctions.GetValueOfResourceTypeValue<int>(GlobalFunctions.GetResourceTypeMethod(tSyncCloud, "DownloadLastAppUpdate", new System.Type[] { typeof(string), typeof(string), typeof(Version), typeof(bool) }).Invoke(cloud, new object[] { path_temp, appmodulename, version, usar_betatest }), "ErrorCode");

                if (result_download_update == 0)
                {
                    ruta_update = path_temp;
                }
                else
                {
                    File.Delete(path_temp);
                }
            }

            return ruta_update;
        }

        void _CheckUpdaterUpdates()
        {
            Type tSyncCloud = GlobalFunctions.GetResourceType("CS", "SoldeDor.TSyncCloud");
            SetTexts("Comprobando actualizaciones del actualizador....", "");
            object cloud = GlobalFunctions.GetResourceTypeInstance(tSyncCloud);
            GlobalFunctions.GetResourceTypeMethod(tSyncCloud, "SetUrl").Invoke(cloud, new object[] { "https://ws.updates.example/ws_db.php?wsdl" });

            FileInfo fiAssembly = new FileInfo(GlobalVars.CurrentAssembly.Location);
            FileInfo[] fiUpdater = fiAssembly.Directory.GetFiles("ADWebIntegrationUpdater.exe");
            if (fiUpdater.Length == 1)
            {
                FileInfo fiUpd = fiUpdater[0];
                FileVersionInfo p = FileVersionInfo.GetVersionInfo(fiUpd.FullName);
                string appmodulename = @"ADWebIntegrationUpdater";
                var version = new Version(p.FileMajorPart, p.FileMinorPart, p.FileBuildPart, p.FilePrivatePart);
                object result_version_info = GlobalFunctions.GetResourceTypeMethod(tSyncCloud, "GetLastAppVersionInfo").Invoke(cloud, new object[] { appmodulename, version, false });

                if (GlobalFunctions.GetValueOfResourceTypeValue<int>(result_version_info, "ErrorCode") == 0)
                {
                    object version_info = GlobalFunctions.GetValueOfResourceTypeValue(result_version_info, "VersionInfo"); 
                    object result_version = GlobalFunctions.GetResourceTypeMethod(version_info.GetType(), "GetVersion").Invoke(version_info, new object[] { });
                    SetTexts("Se ha encontrado una nueva actualización", "Se procederá a descargar la versión " + result_version.ToString() + " del programa actualizador");

                    string path_temp = System.IO.Path.GetTempFileName();

                    int result_download_update = GlobalFunctions.GetValueOfResourceTypeValue<int>(GlobalFunctions.GetResourceTypeMethod(tSyncCloud, "DownloadLastAppUpdate", new System.Type[] { typeof(string), typeof(string), typeof(Version) }).Invoke(cloud, new object[] { path_temp, appmodulename, version }), "ErrorCode"); 

                    if (result_download_update == 0)
                    {
                        // The old executable is deleted first so that File.Move can use its name.
                        // If either step throws, the downloaded temp file is removed.
                        try
                        {
                            File.Delete(fiUpd.FullName);
                            File.Move(path_temp, fiUpd.FullName);
                        }
                        catch
                        {
                            File.Delete(path_temp);
                        }
                    }
                    else
                    {
                        File.Delete(path_temp);
                    }
                }
            }
        }

        /// <summary>
        /// Syncs the package file Modules.adfass with the modules the service lists for this
        /// application. The file holds an "Ensamblados" root with one "Ensamblado" per module, each
        /// with Nombre, DefaultClass, DefaultMethod and Data, which is the module assembly as
        /// base64. The method returns true only when something changed and the file was repacked.
        /// Any exception is written to the event log and ends the check.
        /// </summary>
        bool _CheckModulesUpdates()
        {
            bool somethingchanged = false;

            try
            {
                AppDomain.CreateDomain("NuevoDomain");

                SetTexts("Comprobando actualizaciones de módulos....", "");
                Type tSyncCloud = GlobalFunctions.GetResourceType("CS", "SoldeDor.TSyncCloud");
                object cloud = GlobalFunctions.GetResourceTypeInstance(tSyncCloud);
                GlobalFunctions.GetResourceTypeMethod(tSyncCloud, "SetUrl").Invoke(cloud, new object[] { "https://ws.updates.example/ws_db.php?wsdl" }); 
                var appmodulename = GlobalVars.CurrentAssembly.GetName().Name;
                var version = GlobalVars.CurrentAssembly.GetName().Version;
                bool usar_betatest = false;
                object result_module_info = GlobalFunctions.GetResourceTypeMethod(tSyncCloud, "GetAllAppModules").Invoke(cloud, new object[] { appmodulename, version, usar_betatest });

                if (GlobalFunctions.GetValueOfResourceTypeValue<int>(result_module_info, "ErrorCode") == 0)
                {
                    string module_path = AppDomain.CurrentDomain.BaseDirectory + "Modules.adfass";

                    var currentXdoc = Utils.GetUnpackagedModuleFile(module_path);

                    // A null result from GetUnpackagedModuleFile leads to a new document with an
                    // XML declaration and an empty "Ensamblados" root, so the code below always
                    // has a root to work on.
                    if (currentXdoc == null)
                    {
                        currentXdoc = new XmlDocument();
                        XmlNode docNode = currentXdoc.CreateXmlDeclaration("1.0", "utf-8", null);
                        currentXdoc.AppendChild(docNode);
                        currentXdoc.AppendChild(currentXdoc.CreateNode(XmlNodeType.Element, "Ensamblados", null));
                    }

                    XmlNode AssembliesRoot = currentXdoc.SelectSingleNode("Ensamblados");
                    
                    List<string> AssembliesIDs = new List<string>();

                    object modules = GlobalFunctions.GetValueOfResourceTypeValue(result_module_info, "Modulos");

                    // Module entries are copied into a string-keyed dictionary. If a key appears
                    // twice, the first value is kept.
                    Dictionary<string, object> modules_list = new Dictionary<string, object>();
                    
                    foreach (DictionaryEntry item in modules as IDictionary)
                    {
                        if (!modules_list.ContainsKey(item.Key.ToString()))
                            modules_list.Add(item.Key as string, item.Value);
                    }

                    foreach (KeyValuePair<string, object> moduleItem in modules_list)
                    {

                        // The IDs collected here decide later which stored entries are no longer
                        // offered and must be removed.
                        AssembliesIDs.Add(moduleItem.Key);

                        object version_available = GlobalFunctions.GetResourceTypeMethod(moduleItem.Value.GetType(), "GetVersion").Invoke(moduleItem.Value, new object[] { });

                        XmlNode currentNodoEnsamblado = _GetAssemblyNode(AssembliesRoot, moduleItem.Key);

                        Dictionary<string, string> current_Instruction = new Dictionary<string, string>();                        

                        bool need_update = false;
                        // A module that is not in the file gets a new node with empty defaults and
                        // empty Data, and need_update forces its download.
                        if (currentNodoEnsamblado == null)
                        {
                            currentNodoEnsamblado = currentXdoc.CreateNode(XmlNodeType.Element, "Ensamblado", null);
                            currentNodoEnsamblado.AppendChild(_CreateXMLNode(currentXdoc, "Nombre", moduleItem.Key));

                            currentNodoEnsamblado.AppendChild(_CreateXMLNode(currentXdoc, "DefaultClass", ""));
                            currentNodoEnsamblado.AppendChild(_CreateXMLNode(currentXdoc, "DefaultMethod", ""));
                            need_update = true;
                            currentNodoEnsamblado.AppendChild(_CreateXMLNode(currentXdoc, "Data", ""));
                            current_Instruction.Add("DefaultClass", "");
                            current_Instruction.Add("DefaultMethod", "");
                            AssembliesRoot.AppendChild(currentNodoEnsamblado);
                        }
                        else
                        {                            
                            current_Instruction.Add("DefaultClass", currentNodoEnsamblado.SelectSingleNode("DefaultClass").InnerText);
                            current_Instruction.Add("DefaultMethod", currentNodoEnsamblado.SelectSingleNode("DefaultMethod").InnerText);

                            var assemblyDecode = System.Convert.FromBase64String(currentNodoEnsamblado.SelectSingleNode("Data").InnerText);
                            var current_assembly = System.Reflection.Assembly.Load(assemblyDecode);

                            var current_assembly_version = current_assembly.GetName().Version;

                            if (current_assembly_version.CompareTo(version_available as Version) < 0)
                                need_update = true;
                        }

                        if (need_update)
                        {
                            SetTexts(moduleItem.Key, "Descargando versión " + (version_available as Version).ToString() + " del módulo \"" + moduleItem.Key + "\"");
                            System.IO.MemoryStream mo = new System.IO.MemoryStream();
                            // The module is downloaded into memory. Only on ErrorCode 0 is Data
                            // replaced with the base64 of the stream's bytes. On any other code
                            // the node keeps its earlier Data.
                            int result = GlobalFunctions.GetValueOfResourceTypeValue<int>(GlobalFunctions.GetResourceTypeMethod(tSyncCloud, "DownloadAppModuleUpdate", new System.Type[] { typeof(System.IO.Stream), typeof(string), typeof(string), typeof(Version) }).Invoke(cloud, new object[] { mo, appmodulename, moduleItem.Key, version_available as Version }), "ErrorCode"); 

                            if (result == 0)
                            {
                                mo.Seek(0, SeekOrigin.Begin);

                                var encoded_Resource = System.Convert.ToBase64String(mo.ToArray());

                                currentNodoEnsamblado.SelectSingleNode("Data").InnerText = encoded_Resource;

                                somethingchanged = true;

                                mo.Close();
                            }
                        }
                    }

                    //Eliminar aquellos que ya no están...
                    XmlNodeList lista_assemblies = AssembliesRoot.SelectNodes("Ensamblado");
                    // The matches are copied to a list first, so removing nodes does not disturb
                    // the live XmlNodeList being looped over.
                    foreach (XmlNode ensamblado_item in lista_assemblies.Cast<XmlNode>().ToList())
                    {
                        string assembly_id = ensamblado_item.SelectSingleNode("Nombre").InnerText;
                        if (!AssembliesIDs.Contains(assembly_id))
                        {
                            AssembliesRoot.RemoveChild(ensamblado_item);
                            somethingchanged = true;
                        }
                    }

                    SetTexts("", "");
                    
                    // The file is repacked only when a module was downloaded or removed, so an
                    // unchanged package stays untouched on disk.
                    if (somethingchanged)
                    {
                        Utils.PackXML(currentXdoc, module_path);
                    }
                }
            }
            catch (Exception e)
            {
                try
                {
                    EventLog.WriteEntry("ADWebIntegration", "Error general updates: " + e.Message, EventLogEntryType.Error);
                }
                catch { }
            }

            return somethingchanged;
        }

        /// <summary>
        /// Creates a child element without a namespace and with the given text. The caller still
        /// has to append it.
        /// </summary>
        XmlNode _CreateXMLNode(XmlDocument xDoc, string nombre, string text)
        {
            XmlNode p_node = xDoc.CreateNode(XmlNodeType.Element, nombre, null);
            p_node.InnerText = text;

            return p_node;
        }

        /// <summary>
        /// Searches linearly through the "Ensamblado" children and returns the first whose Nombre
        /// text equals ModuleID, or null when none does. A child without a Nombre element makes
        /// SelectSingleNode return null, and reading its InnerText then throws.
        /// </summary>
        XmlNode _GetAssemblyNode(XmlNode xRoot, string ModuleID)
        {
            XmlNode node_res = null;
            XmlNodeList nodeList = xRoot.SelectNodes("Ensamblado");

            foreach (XmlNode item in nodeList)
            {
                string itemID = item.SelectSingleNode("Nombre").InnerText;
                if (ModuleID.CompareTo(itemID) == 0)
                {
                    node_res = item;
                    break;
                }
            }

            return node_res;
        }

        /// <summary>
        /// Returns true when GlobalFunctions.LoadAssemblies completes. On an exception it writes to
        /// the event log and marks the argument invalid with that exception.
        /// </summary>
        bool _LoadModules()
        {
            bool continuar = false;

            try
            {
                SetTexts("Cargando módulos...", "");

                GlobalFunctions.LoadAssemblies();
                continuar = true;
            }
            catch (Exception e)
            {
                try
                {
                    EventLog.WriteEntry("ADWebIntegration", "Error general loading modules: " + e.Message, EventLogEntryType.Error);
                }
                catch { }
                GlobalVars.ElementoBinding.SetValidezArgumento(false, e);
            }

            return continuar;
        }

        /// <summary>
        /// Replaces the module table with the result of unpacking Modules.adfass. Its keys are the
        /// IDs that each instruction's IDEnsamblado is checked against.
        /// </summary>
        void _LoadExternalAssemblies()
        {
            SetTexts("Cargando módulos...", "");

            string module_path = AppDomain.CurrentDomain.BaseDirectory + "Modules.adfass";

            GlobalVars.EnsambladosCargados.Clear();
            GlobalVars.EnsambladosCargados = Utils.UnPackageFile(module_path);
        }

        /// <summary>
        /// Turns the startup argument into content and runs it. A protocol prefix is removed first,
        /// then the rest is read as a URL to download, a file path, or the literal content. Each
        /// failure is reported through SetValidezArgumento rather than thrown.
        /// </summary>
        void _CheckArguments()
        {
            SetTexts("Comprobando argumentos...", "");

            try
            {
                _CheckParamResult checkProt = new _CheckParamResult();

                string argumento_final = GlobalVars.ArgumentoApp;
                //Comprueba si existe el protocolo indicado como adfirma://
                checkProt = CheckParam(argumento_final, "adfirma://");

                //En caso de no encontrarse ese protocolo, comprueba si existe con el prefijo de adfirma:
                if (!checkProt.Encontrado)
                    checkProt = CheckParam(argumento_final, "adfirma:");

                //Si se ha encontrado algún prefijo, toma ese resultado como la url a comprobar
                if (checkProt.Encontrado)
                    argumento_final = checkProt.Resultado;

                //Si lo recibido es una url que comprueba peticiones http/https/ftp...
                if (_CheckIsURLToDownload(argumento_final))
                {
                    try
                    {
                        //Accede al recurso indicado en la url
                        using (var wc = WebRequest.Create(argumento_final).GetResponse())
                        {
                            using (var strm = wc.GetResponseStream())
                            {
                                using (StreamReader stRead = new StreamReader(strm))
                                {
                                    //Asigna el contenido a desencriptar
                                    GlobalVars.ElementoBinding.ContenidoDesencriptar = stRead.ReadToEnd();
                                }
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        GlobalVars.ElementoBinding.SetValidezArgumento(false, e);
                    }
                }
                //En caso de no ser una url...
                else
                {
                    //Comprueba si es un archivo existente
                    if (File.Exists(argumento_final))
                    {
                        GlobalVars.ElementoBinding.ContenidoDesencriptar = File.ReadAllText(argumento_final);
                    }
                    else
                    {
                        try
                        {
                            //Coge directamente lo recibido
                            GlobalVars.ElementoBinding.ContenidoDesencriptar = argumento_final;

                            //Si el contenido termina en /, eliminan esa barra ya que la codificación URL lo elimina también
                            if (GlobalVars.ElementoBinding.ContenidoDesencriptar.EndsWith("/"))
                                GlobalVars.ElementoBinding.ContenidoDesencriptar = GlobalVars.ElementoBinding.ContenidoDesencriptar.Substring(0, GlobalVars.ElementoBinding.ContenidoDesencriptar.Length - 1);
                        }
                        catch (Exception e)
                        {
                            GlobalVars.ElementoBinding.SetValidezArgumento(false, e);
                        }
                    }
                }

                //Si tenemos un contenido para ejecutar...
                if (!string.IsNullOrEmpty(GlobalVars.ElementoBinding.ContenidoDesencriptar))
                {
                    try
                    {
                        SetTexts("Interpretando contenido...", "");

                        List<ClaseInstrucciones> Instrucciones = Utils.CargarInstrucciones(GlobalVars.ElementoBinding.ContenidoDesencriptar);
                        _EjecutarInstrucciones(Instrucciones);
                    }
                    catch (Exception e)
                    {
                        GlobalVars.ElementoBinding.SetValidezArgumento(false, e);
                    }
                }
                else
                {
                    // The "no instructions" error is raised only while the argument still counts
                    // as valid, so an earlier error such as a failed download is not overwritten.
                    if (GlobalVars.ArgumentoValido)
                        GlobalVars.ElementoBinding.SetValidezArgumento(false, new Exception("No se han podido obtener las intrucciones a realizar"));
                }
            }
            catch (Exception e)
            {
                GlobalVars.ElementoBinding.SetValidezArgumento(false, e);
            }
        }
        /// <summary>
        /// Runs each instruction by finding its class by simple name in the loaded module and its
        /// public method by name. The call is queued on the UI dispatcher, so the loop finishes
        /// before any method runs, and later failures are handled inside the queued action. A null
        /// or empty list is reported as an error, but callers pass the follow-up lists only when
        /// they have items.
        /// </summary>
        void _EjecutarInstrucciones(List<ClaseInstrucciones> Instrucciones)
        {
            if ((Instrucciones != null) && (Instrucciones.Count > 0))
            {
                foreach (var instruccion in Instrucciones)
                {
                    //Si se ha cargado el ensamblado a utilizar...
                    if (GlobalVars.EnsambladosCargados.ContainsKey(instruccion.IDEnsamblado))
                    {
                        try
                        {
                            //Carga todos los tipos del ensamblado
                            var tipos = GlobalVars.EnsambladosCargados[instruccion.IDEnsamblado].Ensamblado.GetTypes();

                            Type ClaseExecute = null;

                            //En cada tipo...
                            foreach (var tipo in tipos)
                            {
                                //Comprueba si coincide la clase indicada...
                                if (tipo.Name.CompareTo(instruccion.NombreClase) == 0)
                                {
                                    ClaseExecute = tipo;
                                }
                            }

                            //Si se ha encontrado la clase correctamente...
                            if (ClaseExecute != null)
                            {
                                //Busca el método
                                MethodInfo metodo = ClaseExecute.GetMethod(instruccion.MetodoALlamar);

                                //Si se ha encontrado correctamente
                                if (metodo != null)
                                {
                                    //Llamada al método                                              
                                    Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                                    {

                                        // While the call runs, references from the module resolve
                                        // against the unpacked modules, and console output is
                                        // redirected to a BindingConsoleWriter. Both are undone
                                        // after the try/catch, on success and on failure alike.
                                        AppDomain.CurrentDomain.AssemblyResolve += new ResolveEventHandler(CurrentDomain_AssemblyResolve);

                                        BindingConsoleWriter consoleBindWriter = new BindingConsoleWriter();
                                        System.IO.TextWriter originalConsoleOut = Console.Out;
                                        Console.SetOut(consoleBindWriter);

                                    //LLamamos al metodo y recibimos el retorno
                                    try
                                        {
                                            if (!string.IsNullOrEmpty(instruccion.Descripcion))
                                                SetTexts(instruccion.Descripcion, "");
                                            else
                                                SetTexts("Ejecutando", "");

                                            // The method is called as static (null target) with
                                            // one argument, the instruction's arguments as an
                                            // array. After it succeeds, the
                                            // InstruccionesSinErrores chain runs. A null return
                                            // value closes the window.
                                            var retorno = metodo.Invoke(null, new object[] { instruccion.Argumentos.ToArray() });
                                            if (instruccion.InstruccionesSinErrores.Count > 0)
                                                _EjecutarInstrucciones(instruccion.InstruccionesSinErrores);

                                        //Si el retorno es null, cierra la aplicación
                                        if (retorno == null)
                                            Close();
                                    }
                                    catch (Exception e)
                                        {
                                            // An exception from the called method arrives wrapped
                                            // in TargetInvocationException. If the instruction has
                                            // an error chain, that chain runs instead of reporting
                                            // the exception.
                                            if (instruccion.InstruccionesConErrores.Count > 0)
                                                _EjecutarInstrucciones(instruccion.InstruccionesConErrores);
                                            else
                                                GlobalVars.ElementoBinding.SetValidezArgumento(false, e);
                                        }

                                        Console.SetOut(originalConsoleOut);

                                        AppDomain.CurrentDomain.AssemblyResolve -= new ResolveEventHandler(CurrentDomain_AssemblyResolve);
                                    }));
                                }
                                //Caso contrario, Mensaje diciendo que el método no existe
                                else
                                    GlobalVars.ElementoBinding.SetValidezArgumento(false, new Exception("No se encuentra el método especificado"));
                            }
                            //Caso contrario mensaje indicando que la clase especificada no existe
                            else
                                GlobalVars.ElementoBinding.SetValidezArgumento(false, new Exception("No se encuentra la clase especificada"));
                        }
                        catch (Exception e)
                        {
                            GlobalVars.ElementoBinding.SetValidezArgumento(false, e);
                        }
                    }
                    else
                        GlobalVars.ElementoBinding.SetValidezArgumento(false, new Exception("No se han interpretado correctamente los parámetros"));
                }
            }
            else
                GlobalVars.ElementoBinding.SetValidezArgumento(false, new Exception("Error al interpretar los parámetros"));
        }

        private Assembly CurrentDomain_AssemblyResolve(object sender, ResolveEventArgs args)
        {
            Assembly assembly = null;
            //Busca en todos los elementos cargados del diccionario 
            //algún ensamblado que coincida y sea indicado de cargar
            foreach (var item in GlobalVars.EnsambladosCargados)
            {
                if (item.Value.Ensamblado.FullName.CompareTo(args.Name) == 0)
                {
                    assembly = item.Value.Ensamblado;
                }
            }

            //En caso de no encontrar un ensamblado idéntico, pasa a comprobar que el NombreCompleto empieza por el deseado
            if (assembly == null)
            {
                try
                {
                    string NombreCorto = args.Name.Substring(0, args.Name.IndexOf(",")).Trim().ToLower();

                    foreach (var item in GlobalVars.EnsambladosCargados)
                    {
                        if (item.Value.Ensamblado.FullName.Substring(0, item.Value.Ensamblado.FullName.IndexOf(",")).Trim().ToLower().CompareTo(NombreCorto) == 0)
                        {
                            assembly = item.Value.Ensamblado;
                        }
                    }
                }
                catch
                { 
                }
            }
            return assembly;
        }

        bool _CheckIsURLToDownload(string argumento)
        {
            bool continuar = false;
            string strToLow = argumento.ToLower().Trim();

            if ((strToLow.StartsWith("http://")) || (strToLow.StartsWith("https://")) || (strToLow.StartsWith("ftp://")))
                continuar = true;
            return continuar;
        }

        /// <summary>
        /// Result of a prefix check. Resultado starts as "" so it is never null.
        /// </summary>
        private class _CheckParamResult
        {
            public bool Encontrado { get; set; }
            public string Resultado { get; set; } = "";
        }
        /// <summary>
        /// Resultado starts as the original string, so text without the prefix comes back
        /// unchanged. The test ignores case and outer whitespace, so "ABC:xyz" with prefix "abc:"
        /// gives Encontrado true and Resultado "xyz".
        /// </summary>
        private _CheckParamResult CheckParam(string cadena, string inicio)
        {
            _CheckParamResult res_result = new _CheckParamResult();

            res_result.Resultado = cadena;
            string cadenaToLower = cadena.ToLower().Trim();
            string inicioToLower = inicio.ToLower().Trim();
            if (cadenaToLower.StartsWith(inicioToLower))
            {
                res_result.Resultado = res_result.Resultado.Substring(inicioToLower.Length);
                res_result.Encontrado = true;
            }

            return res_result;
        }

        /// <summary>
        /// Opens the upload window as a modal dialog owned by this window, which blocks this window
        /// until the dialog closes.
        /// </summary>
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            new Admin.Admin_UploadUpdates { Owner = this }.ShowDialog();
        }
    }
}
