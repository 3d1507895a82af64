using System.Windows.Forms;

namespace ExamplePlugin
{
    /// <summary>
    /// The window the plugin shows when the 0x50 packet arrives; an empty form.
    /// </summary>
    public class Form1 : Form
    {
        public Form1()
        {
            Text = "Example Plugin";
        }
    }
}
