using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using CommonCL;

namespace CreditCardCtrlCL
{
    /// <summary>
    /// The settings page of the card devices: lists the card-device plug-ins found in the
    /// subfolders of <see cref="DevicePath"/> (one may be checked) and saves the choice as the
    /// plug-in's path, relative to the program folder when inside it (the twin of the check-device page).
    /// </summary>
    public class CreditCardDevicesCtrl : UserControl, ISettings
    {
        private readonly GroupBox groupBox1 = new GroupBox();
        private readonly CheckedListBox clbDevices = new CheckedListBox();
        private readonly CheckBox ckbAutoStart = new CheckBox();
        private readonly Dictionary<string, string> _devicePaths = new Dictionary<string, string>();

        public CreditCardDevicesCtrl()
        {
            Font = new System.Drawing.Font("Verdana", 8.25F);
            Size = new System.Drawing.Size(575, 349);
            groupBox1.SetBounds(3, 3, 568, 199);
            groupBox1.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            clbDevices.Name = "clbDevices";
            clbDevices.Dock = DockStyle.Fill;
            clbDevices.CheckOnClick = true;
            clbDevices.ItemCheck += clbDevices_ItemCheck;
            groupBox1.Controls.Add(clbDevices);
            ckbAutoStart.SetBounds(10, 209, 300, 17);
            ckbAutoStart.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
            Controls.Add(ckbAutoStart);
            Controls.Add(groupBox1);
            Load += CreditCardDevicesCtrl_Load;
        }

        /// <summary>
        /// The folder whose subfolders hold the plug-ins.
        /// </summary>
        public string DevicePath { get; set; }

        /// <summary>
        /// The settings the choice is read from and saved to.
        /// </summary>
        public Settings Settings { get; set; }

        /// <summary>
        /// True when the device is to start swiping by itself.
        /// </summary>
        public bool IsAutoSelectChecked
        {
            get { return ckbAutoStart.Checked; }
        }

        /// <summary>
        /// Writes the checked device's path (empty when none) and the auto-start choice, which is
        /// cleared without a device.
        /// </summary>
        public void Save()
        {
            string name = clbDevices.CheckedItems.Count > 0 ? clbDevices.CheckedItems[0].ToString() : null;
            Settings.CreditCardDeviceAssemblyPath = name == null ? "" : _devicePaths[name];
            Settings.AutomaticallyStartCreditCardDevice = name != null && ckbAutoStart.Checked;
        }

        private void CreditCardDevicesCtrl_Load(object sender, EventArgs e)
        {
            groupBox1.Text = FieldNames.AvailableDevices;
            ckbAutoStart.Text = FieldNames.AutoStartDevice;
            Directory.CreateDirectory(DevicePath);
            string baseDirectory = AppDomain.CurrentDomain.BaseDirectory;
            foreach (string deviceDll in Directory.GetDirectories(DevicePath).SelectMany(d => Directory.GetFiles(d, "*.dll")))
            {
                try
                {
                    // A DLL that fails to load or holds no device is left out.
                    ICreditCardDevice device = new DeviceLoader<ICreditCardDevice>(deviceDll).CreateObject();
                    if (device != null && !_devicePaths.ContainsKey(device.DeviceName))
                    {
                        bool inProgram = deviceDll.StartsWith(baseDirectory, StringComparison.OrdinalIgnoreCase);
                        _devicePaths.Add(device.DeviceName, inProgram ? deviceDll.Substring(baseDirectory.Length) : deviceDll);
                        clbDevices.Items.Add(device.DeviceName, string.Equals(_devicePaths[device.DeviceName], Settings.CreditCardDeviceAssemblyPath, StringComparison.OrdinalIgnoreCase));
                    }
                }
                catch (Exception)
                {
                }
            }
            ckbAutoStart.Checked = Settings.AutomaticallyStartCreditCardDevice.GetValueOrDefault(false);
        }

        /// <summary>
        /// Keeps at most one device checked.
        /// </summary>
        private void clbDevices_ItemCheck(object sender, ItemCheckEventArgs e)
        {
            if (e.NewValue != CheckState.Checked)
            {
                return;
            }
            for (int x = 0; x < clbDevices.Items.Count; x++)
            {
                if (x != e.Index)
                {
                    clbDevices.SetItemChecked(x, false);
                }
            }
        }
    }
}
