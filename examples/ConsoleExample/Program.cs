using System;
using System.Collections.Generic;
using SoldeDor;

namespace ConsoleExample
{
    /// <summary>
    /// Ejemplo: ConsoleExample.exe URL [usuario] [clave]. Entra en la app Demo, guarda dos clientes
    /// y los vuelve a leer.
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length < 1)
            {
                Console.Error.WriteLine("uso: mono ConsoleExample.exe URL [usuario] [clave]");
                return 2;
            }
            var cliente = new TSyncCloud
            {
                WSUrl = args[0],
                AppName = "Demo",
                AppVersion = "1.0.0.0",
                AppEncryptKey = "DemoAppKey123456",
                AppEncryptIV = "DemoAppIV1234567",
                UserName = args.Length > 1 ? args[1] : "ana",
                UserPass = args.Length > 2 ? args[2] : "secreto"
            };

            var login = cliente.LoginComplete();
            Console.WriteLine("Login: " + (login.ValidLogin ? "correcto" : "error " + login.ErrorCode + " " + login.ErrorMessage));
            if (!login.ValidLogin) return 1;

            var guardado = cliente.SaveData("Clientes", new List<Dictionary<string, string>>
            {
                new Dictionary<string, string> { { "Nombre", "Eva" }, { "Edad", "30" } },
                new Dictionary<string, string> { { "Nombre", "Juan" }, { "Edad", "41" } }
            });
            foreach (var r in guardado.Valores)
                Console.WriteLine("Guardado: Id " + r.ID_Value + ", estado " + r.Status);

            var datos = cliente.GetData("Clientes", "0");
            Console.WriteLine("Leídos " + datos.CantidadDeRegistrosRetornados + " registros (LSD " + datos.LSD + "):");
            foreach (var fila in datos.Valores)
                Console.WriteLine("  " + fila["Id"] + " " + fila["Nombre"] + " " + fila["Edad"]);
            return guardado.ErrorCode == 0 && datos.ErrorCode == 0 ? 0 : 1;
        }
    }
}
