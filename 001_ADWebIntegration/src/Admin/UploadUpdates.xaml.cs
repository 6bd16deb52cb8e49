using System;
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
        private Type _TipoCS;
        private object _WS;

        public Admin_UploadUpdates()
        {
            InitializeComponent();
        }
        
        private void Button_Click(object sender, RoutedEventArgs e)
        {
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
                        cmbFileTpe.SelectedIndex = 0;
                        FileVersionInfo _Archivo_Exe = FileVersionInfo.GetVersionInfo(_File.FullName);
                        txtVersion.Text = string.Format("{0}.{1}.{2}.{3}", _Archivo_Exe.FileMajorPart, _Archivo_Exe.FileMinorPart, _Archivo_Exe.FileBuildPart, _Archivo_Exe.FilePrivatePart);
                        break;
                    default:
                        cmbFileTpe.SelectedIndex = 1;
                        txtVersion.Text = "";
                        break;
                }
            }
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
        }

        private void _LoadResourceAssemblies()
        {
        }    

        private System.Reflection.Assembly _CurrentDomain_AssemblyResolveInit(object sender, ResolveEventArgs args)
        {
            return null;
        }
    }
}
