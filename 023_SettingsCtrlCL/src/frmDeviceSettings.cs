using System;
using System.Drawing;
using System.Net;
using System.Windows.Forms;
using CommonCL;

namespace SettingsCtrlCL
{
    /// <summary>
    /// The connection of the PAX S300 terminal: its IP address and port, kept in the settings'
    /// <see cref="Settings.DeviceSettings"/> as "address:port". OK needs a valid address and port
    /// and marks the settings updated when they changed.
    /// </summary>
    public class frmDeviceSettings : Form
    {
        private readonly TextBox txtAddress = new TextBox();
        private readonly TextBox txtPort = new TextBox();
        private readonly Button btnOk = new Button();
        private readonly Button btnCancel = new Button();

        public frmDeviceSettings()
        {
            Text = WindowTitles.DeviceSettings;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            ClientSize = new Size(330, 110);
            Controls.Add(new Label { Text = FieldNames.TerminalAddress, Location = new Point(12, 15), AutoSize = true });
            Controls.Add(new Label { Text = FieldNames.TerminalPort, Location = new Point(12, 44), AutoSize = true });
            txtAddress.Name = "txtAddress";
            txtAddress.SetBounds(150, 12, 168, 20);
            txtPort.Name = "txtPort";
            txtPort.SetBounds(150, 41, 70, 20);
            btnOk.Text = Buttons.OK;
            btnOk.SetBounds(162, 75, 75, 23);
            btnOk.Click += btnOk_Click;
            btnCancel.Text = Buttons.Cancel;
            btnCancel.DialogResult = DialogResult.Cancel;
            btnCancel.SetBounds(243, 75, 75, 23);
            Controls.AddRange(new Control[] { txtAddress, txtPort, btnOk, btnCancel });
            AcceptButton = btnOk;
            CancelButton = btnCancel;

            string current = GlobalVariables._settings.DeviceSettings ?? string.Empty;
            int colon = current.LastIndexOf(':');
            txtAddress.Text = colon < 0 ? current : current.Substring(0, colon);
            txtPort.Text = colon < 0 ? string.Empty : current.Substring(colon + 1);
        }

        private void btnOk_Click(object sender, EventArgs e)
        {
            IPAddress address;
            ushort port;
            if (!IPAddress.TryParse(txtAddress.Text.Trim(), out address) || !ushort.TryParse(txtPort.Text.Trim(), out port) || port == 0)
            {
                return;
            }
            string value = address + ":" + port;
            if (value != GlobalVariables._settings.DeviceSettings)
            {
                GlobalVariables._settings.DeviceSettings = value;
                GlobalVariables._settings.DeviceSettingsUpdated = true;
            }
            DialogResult = DialogResult.OK;
        }
    }
}
