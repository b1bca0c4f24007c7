// Stand-in for a third-party plug-in's own options dialog. The setting EXAMPLE_PLUGIN_ANSWER
// (environment, "OK" or "Cancel") lets a test or run have the dialog press that button itself once shown.
using System;
using System.Drawing;
using System.Windows.Forms;

namespace ExamplePlugin
{
    /// <summary>
    /// Asks for the reply prefix.
    /// </summary>
    public class OptionsForm : Form
    {
        private readonly TextBox _prefix;

        /// <summary>
        /// The dialog, showing <paramref name="prefix"/>.
        /// </summary>
        public OptionsForm(string prefix)
        {
            Text = "Example plug-in options";
            ClientSize = new Size(320, 90);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterScreen;
            Controls.Add(new Label { Text = "Reply prefix:", Location = new Point(10, 14), AutoSize = true });
            _prefix = new TextBox { Text = prefix, Location = new Point(100, 10), Width = 210 };
            Button ok = new Button { Text = "OK", DialogResult = DialogResult.OK, Location = new Point(150, 50) };
            Button cancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel, Location = new Point(235, 50) };
            Controls.AddRange(new Control[] { _prefix, ok, cancel });
            AcceptButton = ok;
            CancelButton = cancel;

            string answer = Environment.GetEnvironmentVariable("EXAMPLE_PLUGIN_ANSWER");
            if (!string.IsNullOrEmpty(answer))
            {
                Shown += (s, e) => BeginInvoke(new Action((answer == "OK" ? ok : cancel).PerformClick));
            }
        }

        /// <summary>
        /// The prefix entered.
        /// </summary>
        public string Prefix
        {
            get { return _prefix.Text; }
        }
    }
}
