/*
 * Builds and shows a fixed-size modal form that asks for a channel's name, IP and port, with each
 * box prefilled from the matching default. When Save closes the dialog, the caller gets the
 * trimmed text of the three boxes in the order ip, port, name. Any other way of closing returns
 * three empty strings. Callers therefore cannot tell a cancel from a dialog saved with every box
 * blank.
 */
using System.Windows.Forms;

namespace SMU_Auto_Cailbration
{
    public static class ChannelPrompt
    {
        public static (string ip, string port, string name) ShowDialog(string caption, string defaultIP, string defaultPort, string defaultName = "")
        {
            using Form prompt = new Form()
            {
                Width = 350,
                Height = 220,
                FormBorderStyle = FormBorderStyle.FixedDialog, // <-- Fixed size
                Text = caption,
                StartPosition = FormStartPosition.CenterParent,
                MaximizeBox = false
            };

            Label labelName = new Label() { Left = 40, Top = 23, Width = 40, Text = "Name" };
            TextBox textBoxName = new TextBox() { Left = 80, Top = 20, Width = 200 };

            Label labelIP = new Label() { Left = 40, Top = 63, Width = 40, Text = "IP" };
            TextBox textBoxIP = new TextBox() { Left = 80, Top = 60, Width = 200 };

            Label labelPort = new Label() { Left = 40, Top = 100, Width = 40, Text = "Port" };
            TextBox textBoxPort = new TextBox() { Left = 80, Top = 100, Width = 200 };


            // Setting DialogResult on the button makes a click close the modal form with OK, with
            // no click handler needed.
            Button confirmation = new Button()
            {
                Text = "Save",
                Left = 210,
                Width = 100,
                Top = 140,
                DialogResult = DialogResult.OK
            };

            textBoxName.Text = defaultName;
            textBoxIP.Text = defaultIP;
            textBoxPort.Text = defaultPort;

            prompt.Controls.Add(textBoxIP);
            prompt.Controls.Add(confirmation);
            prompt.Controls.Add(labelIP);
            prompt.Controls.Add(textBoxPort);
            prompt.Controls.Add(labelPort);
            prompt.Controls.Add(textBoxName);
            prompt.Controls.Add(labelName);
            // AcceptButton lets Enter in any text box confirm the dialog just as a click on Save
            // would.
            prompt.AcceptButton = confirmation;

            if (prompt.ShowDialog() == DialogResult.OK)
            {
                return (textBoxIP.Text.Trim(), textBoxPort.Text.Trim(), textBoxName.Text.Trim());
            }

            // Reached when the form is closed without Save, for example with the title-bar close
            // box.
            return ("", "", "");
        }
    }
}
