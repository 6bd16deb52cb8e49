using System.IO;
using System.Text;

namespace ADWebIntegration
{
    /// <summary>
    /// Console output of a module, shown line by line as the window's second text.
    /// </summary>
    public class BindingConsoleWriter : TextWriter
    {
        private readonly StringBuilder _Linea = new StringBuilder();

        public override Encoding Encoding
        {
            get { return Encoding.UTF8; }
        }

        public override void Write(char value)
        {
            if (value == '\n')
            {
                _Linea.Clear();
            }
            else if (value != '\r')
            {
                _Linea.Append(value);
                GlobalVars.ElementoBinding.TextoSecundario = _Linea.ToString();
            }
        }
    }
}
