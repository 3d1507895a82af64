using System.Drawing;
using System.Windows.Forms;

namespace Asgard3.Forms
{
    /// <summary>
    /// Asks for one line of text (BotCore.InputBox): OK gives the text, Cancel an empty string.
    /// </summary>
    public class InputBoxDialog : Form
    {
        private readonly Label _prompt = new Label {Location = new Point(9, 9), Size = new Size(366, 40)};
        private readonly TextBox _input = new TextBox {Location = new Point(12, 52), Size = new Size(360, 20)};

        public InputBoxDialog()
        {
            // Buttons with a DialogResult close the dialog when it is shown modally.
            var ok = new Button {Text = "OK", DialogResult = DialogResult.OK, Location = new Point(216, 80)};
            var cancel = new Button {Text = "Cancel", DialogResult = DialogResult.Cancel, Location = new Point(297, 80)};
            // InputResponse is set only by OK. Cancel or closing the window leaves it empty, and
            // so does OK with nothing typed, so the caller cannot tell these apart.
            ok.Click += (s, e) => InputResponse = _input.Text;
            Controls.AddRange(new Control[] {_prompt, _input, ok, cancel});
            AcceptButton = ok;
            CancelButton = cancel;
            ClientSize = new Size(384, 112);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = MinimizeBox = false;
            StartPosition = FormStartPosition.CenterParent;
        }

        public string FormPrompt
        {
            get => _prompt.Text;
            set => _prompt.Text = value;
        }

        public string FormCaption
        {
            get => Text;
            set => Text = value;
        }

        public string DefaultValue
        {
            get => _input.Text;
            set => _input.Text = value;
        }

        public string InputResponse { get; set; } = "";
    }
}
