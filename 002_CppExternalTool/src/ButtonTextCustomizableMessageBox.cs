using System.Drawing;
using System.Windows.Forms;

namespace CppExternalTool
{
    /// <summary>
    /// Modal message box whose button texts can be set; a button without a text keeps its
    /// default one.
    /// </summary>
    public class ButtonTextCustomizableMessageBox
    {
        public class ButtonTexts
        {
            public string OK { get; set; }
            public string Cancel { get; set; }
            public string Yes { get; set; }
            public string No { get; set; }
        }

        public ButtonTexts ButtonText { get; } = new ButtonTexts();

        /// <summary>
        /// Shows the box and returns the result of the button pressed.
        /// </summary>
        public DialogResult Show(string text, string caption, MessageBoxButtons buttons)
        {
            using (Form form = new Form())
            {
                form.Text = caption;
                form.FormBorderStyle = FormBorderStyle.FixedDialog;
                form.StartPosition = FormStartPosition.CenterScreen;
                form.ControlBox = false;
                form.ShowInTaskbar = false;
                form.AutoSize = true;
                form.AutoSizeMode = AutoSizeMode.GrowAndShrink;

                FlowLayoutPanel buttonPanel = new FlowLayoutPanel() { Dock = DockStyle.Bottom, AutoSize = true, FlowDirection = FlowDirection.RightToLeft };
                // Added right to left, so the last button of each pair comes first.
                switch (buttons)
                {
                    case MessageBoxButtons.OKCancel:
                        form.CancelButton = AddButton(buttonPanel, ButtonText.Cancel ?? "Cancel", DialogResult.Cancel);
                        form.AcceptButton = AddButton(buttonPanel, ButtonText.OK ?? "OK", DialogResult.OK);
                        break;
                    case MessageBoxButtons.YesNo:
                        AddButton(buttonPanel, ButtonText.No ?? "No", DialogResult.No);
                        form.AcceptButton = AddButton(buttonPanel, ButtonText.Yes ?? "Yes", DialogResult.Yes);
                        break;
                    default:
                        form.AcceptButton = AddButton(buttonPanel, ButtonText.OK ?? "OK", DialogResult.OK);
                        break;
                }

                Label message = new Label() { Text = text, AutoSize = true, MaximumSize = new Size(400, 0), Margin = new Padding(16), Dock = DockStyle.Top };
                form.Controls.Add(message);
                form.Controls.Add(buttonPanel);
                return form.ShowDialog();
            }
        }

        private static Button AddButton(FlowLayoutPanel panel, string text, DialogResult result)
        {
            Button button = new Button() { Text = text, DialogResult = result, AutoSize = true, MinimumSize = new Size(80, 0) };
            panel.Controls.Add(button);
            return button;
        }
    }
}
