/*
 * Shows and edits whether HTTP messaging is allowed and on which port. On load, an
 * HttpServiceProcessor built from Settings and the event log supplies the initial check state, the
 * port text, and whether the port box can be edited. Save builds a new processor, hands it the
 * parsed port and the check state, and logs the outcome.
 */
using System;
using System.Windows.Forms;


namespace SettingsCtrlCL
{
    public partial class ctrlHttpService : UserControl, CommonCL.ISettings
    {
        private CommonCL.IEventLog Log;

        public ctrlHttpService(CommonCL.IEventLog Log)
        {
            InitializeComponent();

            this.Log = Log;
            this.lblPort.Text = FieldNames.HttpPort;
            this.chkHttp.Text = FieldNames.AllowHttp;
        }

        private void ctrlHttpService_Load(object sender, EventArgs e)
        {
            Interfaces.IHttpServiceProcessor processor = new HttpServiceProcessor(this.Settings, this.Log);
            this.chkHttp.Checked = processor.WasEnabled;
            this.txtPort.Enabled = processor.EnableTextBox;
            this.txtPort.Text = processor.GetPort();
        }

        private void chkHttp_CheckedChanged(object sender, EventArgs e)
        {
            // The port can only be edited while HTTP is allowed.
            this.txtPort.Enabled = chkHttp.Checked;
        }

        public CommonCL.Settings Settings {
            get;
            set;
        }

        public void Save()
        {
            Interfaces.IHttpServiceProcessor processor = new HttpServiceProcessor(this.Settings, this.Log);

            int port;
            bool success;

            // Text that is not an integer, such as an empty box, skips the save and writes no log
            // entry.
            if (int.TryParse(txtPort.Text, out port)) {
                success = processor.Save(port, chkHttp.Checked);

                if (success == true) {
                    Log.WriteEntry("HTTP messaging enabled");
                } else {
                    Log.WriteEntry("Enable HTTP messaging error or canceled");
                }
            }
        }
    }
}
