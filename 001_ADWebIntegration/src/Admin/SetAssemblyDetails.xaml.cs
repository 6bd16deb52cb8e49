using System.Windows;
using System.Windows.Controls;

namespace ADWebIntegration.Admin
{
    /// <summary>
    /// Interaction logic for Admin_SetAssemblyDetails.xaml
    /// </summary>
    public partial class Admin_SetAssemblyDetails : Window
    {
        public Admin_SetAssemblyDetails()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Leaves the text boxes untouched for any argument, including null.
        /// </summary>
        public void LoadAssemblyDetails(ElementoEnsamblado elemento)
        {
        }

        /// <summary>
        /// Returns a fresh instance every time, and nothing entered in the text boxes is read into
        /// it.
        /// </summary>
        public ElementoEnsamblado GetAssemblyDetails()
        {
            return new ElementoEnsamblado();
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
        }
    }
}
