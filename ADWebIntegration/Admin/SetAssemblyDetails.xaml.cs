using System.Windows;
using System.Windows.Controls;

namespace ADWebIntegration.Admin
{
    /// <summary>
    /// Interaction logic for Admin_SetAssemblyDetails.xaml
    /// </summary>
    public partial class Admin_SetAssemblyDetails : Window
    {
        private ElementoEnsamblado _Elemento = new ElementoEnsamblado();

        public Admin_SetAssemblyDetails()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Shows the module's ID, class, method and path; null stands for a new module.
        /// </summary>
        public void LoadAssemblyDetails(ElementoEnsamblado elemento)
        {
            _Elemento = elemento ?? new ElementoEnsamblado();
            txtID.Text = _Elemento.ID;
            txtClass.Text = _Elemento.Clase;
            txtMethod.Text = _Elemento.Metodo;
            lblRuta.Text = _Elemento.Ruta;
        }

        /// <summary>
        /// The loaded module with what the text boxes hold.
        /// </summary>
        public ElementoEnsamblado GetAssemblyDetails()
        {
            _Elemento.ID = txtID.Text;
            _Elemento.Clase = txtClass.Text;
            _Elemento.Metodo = txtMethod.Text;
            return _Elemento;
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = "OK".Equals(((Button)sender).Content);
        }
    }
}
