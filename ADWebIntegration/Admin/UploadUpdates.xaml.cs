/*
 * Uploads an application or module update file to a web service through a type loaded by
 * reflection from resource assemblies. Window_Loaded loads those assemblies, hooks assembly
 * resolution for the window's lifetime, creates the service object and fills the URL and
 * application name. Choosing a file fills its extension, module ID, file type and version. Upload
 * then sets the URL and calls the matching upload method on that same object, so it relies on
 * Window_Loaded having run first.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Shapes;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Windows.Threading;

using Microsoft.Win32;

namespace ADWebIntegration.Admin
{
    /// <summary>
    /// Interaction logic for Admin_UploadUpdates.xaml
    /// </summary>
    public partial class Admin_UploadUpdates : Window
    {
        /// <summary>
        /// Reflected service type and its instance; both stay null until Window_Loaded sets them.
        /// </summary>
        private Type _TipoCS;
        private object _WS;

        public Admin_UploadUpdates()
        {
            InitializeComponent();
        }
        
        /// <summary>
        /// "..." picks the file; Upload sends it as an update of the application or of the module,
        /// through the TSyncCloud of the embedded SoldeDor.
        /// </summary>
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            if ("...".Equals(((Button)sender).Content))
            {
                OpenFileDialog dlg = new OpenFileDialog();
                if (dlg.ShowDialog(this) == true)
                    txtFilePath.Text = dlg.FileName;
                return;
            }

            try
            {
                // The URL is applied before every upload, so edits to the text box take effect on
                // the next send.
                GlobalFunctions.GetResourceTypeMethod(_TipoCS, "SetUrl").Invoke(_WS, new object[] { txtWSUrl.Text });
                Type tipoFichero = GlobalFunctions.GetResourceType("CS", "SoldeDor.UpdatesFileTypesEnum");
                // Types and values are kept in step by position: entry i of one describes entry i
                // of the other.
                var tipos = new List<Type> { typeof(string), typeof(string), typeof(Version), tipoFichero, typeof(string), typeof(bool), typeof(string), typeof(string), typeof(string) };
                // Version.Parse throws on blank or malformed text, as left for non-assembly files,
                // and the catch below reports it; the combo index becomes the enum value with the
                // same number.
                var valores = new List<object> { txtFilePath.Text, txtAppName.Text, Version.Parse(txtVersion.Text), Enum.ToObject(tipoFichero, cmbFileType.SelectedIndex),
                    txtExtension.Text, chkIsbeta.IsChecked == true, txtUpdateInfo.Text, txtChangeLog.Text, txtDescription.Text };
                string metodo = "UploadAppUpdate";
                if (rdIsModule.IsChecked == true)
                {
                    metodo = "UploadAppModuleUpdate";
                    // Inserting at index 2 in both lists keeps them aligned, giving path, app
                    // name, module ID, version and the rest.
                    tipos.Insert(2, typeof(string));
                    valores.Insert(2, txtModuleID.Text);
                }
                object resultado = GlobalFunctions.GetResourceTypeMethod(_TipoCS, metodo, tipos.ToArray()).Invoke(_WS, valores.ToArray());
                // An ErrorCode of 0 means success; any other code is shown with the result's
                // ErrorMessage.
                int error = GlobalFunctions.GetValueOfResourceTypeValue<int>(resultado, "ErrorCode");
                MessageBox.Show(this, error == 0 ? "Actualización subida correctamente" : "Error " + error + ": " + GlobalFunctions.GetValueOfResourceTypeValue<string>(resultado, "ErrorMessage"), Title);
            }
            catch (Exception ex)
            {
                // Reflection, parsing and service failures all end here as an error box.
                MessageBox.Show(this, ex.Message, Title, MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private void txtFilePath_TextChanged(object sender, TextChangedEventArgs e)
        {
            string _Archivo = txtFilePath.Text;

            // The handler runs on every keystroke, so nothing is filled in until the text names an
            // existing file; partial paths leave the fields as they were.
            if (File.Exists(_Archivo))
            {
                FileInfo _File = new FileInfo(_Archivo);

                txtExtension.Text = _File.Extension;

                //The main application has no module ID
                if (rdIsMainApp.IsChecked.Value)
                    txtModuleID.Text = "";
                else
                    txtModuleID.Text = System.IO.Path.GetFileNameWithoutExtension(_File.Name);

                // The match is case-sensitive, so ".EXE" or ".Dll" falls to the default branch and
                // gets no version.
                switch (_File.Extension)
                {
                    case ".exe":
                    case ".dll":
                        // Index 0 is the "Assembly" item and index 1 is "Other", so reordering the
                        // combo box items breaks this mapping.
                        cmbFileType.SelectedIndex = 0;
                        FileVersionInfo _Archivo_Exe = FileVersionInfo.GetVersionInfo(_File.FullName);
                        txtVersion.Text = string.Format("{0}.{1}.{2}.{3}", _Archivo_Exe.FileMajorPart, _Archivo_Exe.FileMinorPart, _Archivo_Exe.FileBuildPart, _Archivo_Exe.FilePrivatePart);
                        break;
                    default:
                        cmbFileType.SelectedIndex = 1;
                        txtVersion.Text = "";
                        break;
                }
            }
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            _LoadResourceAssemblies();
            // Hooked before any resource type is looked up, so references between resource
            // assemblies can resolve.
            AppDomain.CurrentDomain.AssemblyResolve += _CurrentDomain_AssemblyResolveInit;
            // Unhooked on close so the process-wide event stops calling this window's handler.
            Closed += (s, a) => AppDomain.CurrentDomain.AssemblyResolve -= _CurrentDomain_AssemblyResolveInit;

            _TipoCS = GlobalFunctions.GetResourceType("CS", "SoldeDor.TSyncCloud");
            _WS = GlobalFunctions.GetResourceTypeInstance(_TipoCS);
            // GetCurrentURL takes no arguments, hence the empty array.
            txtWSUrl.Text = (string)GlobalFunctions.GetResourceTypeMethod(_TipoCS, "GetCurrentURL").Invoke(_WS, new object[0]);
            // The default application name is the running assembly's own name.
            txtAppName.Text = Assembly.GetExecutingAssembly().GetName().Name;
            rdIsMainApp.IsChecked = true;
        }

        private void _LoadResourceAssemblies()
        {
            // Delegates to MainWindow so both windows load resources the same way.
            MainWindow._LoadResourceAssemblies();
        }    

        private System.Reflection.Assembly _CurrentDomain_AssemblyResolveInit(object sender, ResolveEventArgs args)
        {
            // Resolution is handled entirely by MainWindow's handler.
            return MainWindow._CurrentDomain_AssemblyResolveInit(sender, args);
        }
    }
}
