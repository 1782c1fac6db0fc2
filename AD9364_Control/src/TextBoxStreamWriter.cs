using System;
using System.IO;
using System.Text;
using System.Windows.Forms;

namespace AD9364_Control
{
    /// <summary>
    /// Console writer that appends to a text box. Other threads queue their text on the UI thread
    /// without waiting for it.
    /// </summary>
    public class TextBoxStreamWriter : TextWriter
    {
        TextBox _output = null;

        public TextBoxStreamWriter(TextBox output)
        {
            _output = output;
        }

        public override void Write(char value)
        {
            Write(value.ToString());
        }

        public override void Write(string value)
        {
            try
            {
                if (_output.InvokeRequired)
                    _output.BeginInvoke((MethodInvoker)delegate { _output.AppendText(value); });
                else
                    _output.AppendText(value);
            }
            catch (Exception)
            {
                // the window is gone
            }
        }

        public override Encoding Encoding
        {
            get { return Encoding.UTF8; }
        }
    }
}
