using System;
using System.Collections.Generic;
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
                List<Button> buttonList = new List<Button>();
                // Added right to left, so the last button of each pair comes first.
                switch (buttons)
                {
                    case MessageBoxButtons.OKCancel:
                        form.CancelButton = AddButton(buttonList, ButtonText.Cancel ?? "Cancel", DialogResult.Cancel);
                        form.AcceptButton = AddButton(buttonList, ButtonText.OK ?? "OK", DialogResult.OK);
                        break;
                    case MessageBoxButtons.YesNo:
                        AddButton(buttonList, ButtonText.No ?? "No", DialogResult.No);
                        form.AcceptButton = AddButton(buttonList, ButtonText.Yes ?? "Yes", DialogResult.Yes);
                        break;
                    default:
                        form.AcceptButton = AddButton(buttonList, ButtonText.OK ?? "OK", DialogResult.OK);
                        break;
                }

                // Laid out by hand: the text wrapped at 400, the buttons side by side below it, and
                // the box sized from both, since a form does not size itself from docked children
                // everywhere.
                Label message = new Label() { Text = text, Location = new Point(16, 16) };
                form.Controls.Add(message);
                form.Controls.AddRange(buttonList.ToArray());
                message.Size = message.GetPreferredSize(new Size(400, 0));
                int buttonsWidth = 0, buttonsHeight = 0;
                foreach (Button button in buttonList)
                {
                    buttonsWidth += button.Width + 6;
                    buttonsHeight = Math.Max(buttonsHeight, button.Height);
                }
                form.ClientSize = new Size(Math.Max(message.Width, buttonsWidth - 6) + 32, message.Bottom + 16 + buttonsHeight + 12);
                int x = form.ClientSize.Width - 16;
                foreach (Button button in buttonList)
                {
                    x -= button.Width;
                    button.Location = new Point(x, message.Bottom + 16);
                    x -= 6;
                }
                // Focused first, so Enter presses the accept button as in a standard message box.
                form.ActiveControl = (Control)form.AcceptButton;
                return form.ShowDialog();
            }
        }

        private static Button AddButton(List<Button> buttonList, string text, DialogResult result)
        {
            Button button = new Button() { Text = text, DialogResult = result, AutoSize = true, MinimumSize = new Size(80, 0) };
            buttonList.Add(button);
            return button;
        }
    }
}
