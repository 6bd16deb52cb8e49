using System;
using System.ComponentModel;

namespace ADWebIntegration
{
    /// <summary>
    /// The main window's DataContext: the two texts it shows and the content being run.
    /// </summary>
    public class ElementoBindingClass : INotifyPropertyChanged
    {
        private string _TextoPrincipal = "";
        private string _TextoSecundario = "";

        public event PropertyChangedEventHandler PropertyChanged;

        public string TextoPrincipal
        {
            get { return _TextoPrincipal; }
            set { _TextoPrincipal = value; _Notificar("TextoPrincipal"); }
        }

        public string TextoSecundario
        {
            get { return _TextoSecundario; }
            set { _TextoSecundario = value; _Notificar("TextoSecundario"); }
        }

        public ModoAppEnum ModoApp
        {
            get { return GlobalVars.ModoApp; }
        }

        /// <summary>
        /// The instructions as received: the content of the URL or file, or the argument itself.
        /// </summary>
        public string ContenidoDesencriptar { get; set; } = "";

        public void ModoAppChanged()
        {
            _Notificar("ModoApp");
        }

        /// <summary>
        /// Records whether the argument could be run; an error is shown on the window.
        /// </summary>
        public void SetValidezArgumento(bool valido, Exception error)
        {
            GlobalVars.ArgumentoValido = valido;
            if (!valido)
            {
                TextoPrincipal = "No se ha podido ejecutar la petición";
                TextoSecundario = error == null ? "" : error.Message;
            }
        }

        private void _Notificar(string propiedad)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propiedad));
        }
    }
}
