using System;
using System.Windows.Forms;
using SoldeDor;
using SoldeDor.Controls;

namespace GridExample
{
    /// <summary>
    /// Ejemplo: GridExample.exe URL [tabla]. Muestra la tabla (Clientes por defecto) de la app
    /// Demo en un TSyncCloudGrid; un doble clic abre el formulario que edita la fila en el
    /// servidor.
    /// </summary>
    public static class Program
    {
        [STAThread]
        public static int Main(string[] args)
        {
            if (args.Length < 1)
            {
                Console.Error.WriteLine("uso: mono GridExample.exe URL [tabla]");
                return 2;
            }
            var grid = new TSyncCloudGrid { Dock = DockStyle.Fill };
            grid.DorraTroOptions.WSClient = new TSyncCloud
            {
                WSUrl = args[0],
                AppName = "Demo",
                AppVersion = "1.0.0.0",
                AppEncryptKey = "DemoAppKey123456",
                AppEncryptIV = "DemoAppIV1234567",
                UserName = "ana",
                UserPass = "secreto"
            };
            grid.DorraTroOptions.TableName = args.Length > 1 ? args[1] : "Clientes";
            grid.OnCSLoadingDataError += (s, e) => MessageBox.Show("Error " + e.ErrorNumber + " " + e.ErrorMessage);

            var frm = new Form { Text = "TSyncCloudGrid - " + grid.DorraTroOptions.TableName, Width = 800, Height = 400 };
            frm.Controls.Add(grid);
            frm.Shown += (s, e) => grid.LoadData();
            Application.Run(frm);
            return 0;
        }
    }
}
