/*
 * A settings panel that lists the EMV devices from the semicolon-separated
 * GlobalVariables.EMV_Devices and checks the one matching the current terminal module. It keeps at
 * most one device checked. Changes go to the shared settings object: the device and the print
 * option can be written at once, and Save writes all three values. The onLoad flag keeps
 * DeviceSelected from firing while the list is being filled.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using CommonCL;

namespace EMVCreditCardCtrlCL
{
    public partial class EMVDevicesCtrl : UserControl
    {
        /// <summary>
        /// True only while EMVDevicesCtrl_Load fills the list.
        /// </summary>
        bool onLoad;
        /// <summary>
        /// Raised only when a checked item is selected after loading has finished.
        /// </summary>
        public EventHandler DeviceSelected;

        /// <summary>
        /// Returns the global settings object, so every write here is seen at once by all other
        /// readers.
        /// </summary>
        public CommonCL.Settings Settings
        {
            get
            {
                return GlobalVariables._settings;
            }
        }

        public bool IsAutoSelectChecked
        {
            get
            {
                return cbAutoStartSwipe.Checked;
            }
        }

        public EMVDevicesCtrl()
        {
            InitializeComponent();
        }

        private void EMVDevicesCtrl_Load(object sender, EventArgs e)
        {
            onLoad = true;
            grbAvailableDevices.Text = FieldNames.AvailableDevices;
            cbAutoStartSwipe.Text = FieldNames.AutoStartDevice;
            chkAutoPrintEMVReceipt.Text = FieldNames.AutoPrintEMVReceipt;

            // Split always yields at least one entry, so an empty EMV_Devices adds one blank item.
            // Entries are compared trimmed but added as written, so for "A; B" the second item is
            // " B" with its space.
            foreach (string s in GlobalVariables.EMV_Devices.Split(';').ToList())
            {
                if (s.Trim().Equals(Settings.TerminalModuleName))
                {
                    clbDevices.Items.Add(s, true);
                    // Loaded only when a listed device matches. Otherwise the box stays at its
                    // designer default.
                    cbAutoStartSwipe.Checked = Settings.AutomaticallyStartCreditCardDevice.GetValueOrDefault(false);
                }
                else
                {
                    clbDevices.Items.Add(s, false);
                }

                chkAutoPrintEMVReceipt.Checked = Settings.AutomaticallyPrintEMVReceipt.GetValueOrDefault(false);
            }
            onLoad = false;
        }

        /// <summary>
        /// Unchecks every other item so that only the one being changed can end up checked.
        /// </summary>
        private void clbDevices_ItemCheck(object sender, ItemCheckEventArgs e)
        {
            for (int i = 0; i < clbDevices.Items.Count; i++)
            {
                if (i != e.Index)
                {
                    clbDevices.SetItemCheckState(i, CheckState.Unchecked);
                }
            }
        }

        /// <summary>
        /// The module name is cleared first, so with nothing checked it is saved as empty and
        /// auto-start as false. Auto-start is stored as true only when a non-empty device is
        /// checked and the box is ticked.
        /// </summary>
        public void Save()
        {
            Settings.TerminalModuleName = string.Empty;
            if (clbDevices.CheckedItems.Count > 0)
            {
                Settings.TerminalModuleName = clbDevices.CheckedItems[0].ToString();
                Settings.AutomaticallyStartCreditCardDevice = ((Settings.TerminalModuleName != string.Empty) && cbAutoStartSwipe.Checked);
            }
            else
            {
                Settings.AutomaticallyStartCreditCardDevice = false;
            }

            Settings.AutomaticallyPrintEMVReceipt = chkAutoPrintEMVReceipt.Checked;
        }

        private void clbDevices_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Requires the selected item to be checked, loading to be over and a subscriber to
            // exist. The single-check rule makes CheckedItems[0] the chosen device.
            if (clbDevices.SelectedIndex >= 0 && clbDevices.GetItemChecked(clbDevices.SelectedIndex) && !onLoad && DeviceSelected != null)
            {
                Settings.TerminalModuleName = clbDevices.CheckedItems[0].ToString();
                DeviceSelected(this, new EventArgs());
            }
        }

        private void chkAutoPrintEMVReceipt_CheckedChanged(object sender, EventArgs e)
        {
            // Stored immediately as well as on Save.
            Settings.AutomaticallyPrintEMVReceipt = chkAutoPrintEMVReceipt.Checked;
        }
    }
}
