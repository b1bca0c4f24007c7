/*
 * Lets the user pick one check device from DLLs that implement IVirtualCheckDevice, and stores
 * that choice in Settings. On Load it scans each subdirectory of DevicePath, loads each DLL
 * through DeviceLoader, and fills both _devices and the checked list, matching entries by
 * DeviceName. It then re-checks the device whose stored path matches
 * Settings.CheckDeviceAssemblyPath. Save writes the checked device's path relative to the
 * application base directory. DevicePath and Settings must be set before Load runs.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using CommonCL;

namespace VirtualCheckCtrlCL
{
    public partial class VirtualCheckDevicesCtrl : UserControl, ISettings
    {
        public string DevicePath { get; set; }
        public Settings Settings { get; set; }
        /// <summary>
        /// Created in Load; GetFilePath and GetDeviceName search it, so it is null until the
        /// control has loaded.
        /// </summary>
        List<VirtualCheckDevice> _devices;

        public VirtualCheckDevicesCtrl()
        {
            InitializeComponent();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Pairs a loaded device with the DLL path it came from, so a name picked in the list can
        /// be turned back into a path for Settings.
        /// </summary>
        public class VirtualCheckDevice
        {
            public IVirtualCheckDevice IDevice { get; set; }
            public string FilePath { get; set; }
        }

        private void VirtualCheckDevicesCtrl_Load(object sender, EventArgs e)
        {
            groupBox1.Text = FieldNames.AvailableDevices;
            ckbAutoStart.Text = FieldNames.AutoStartDevice;

            // Creating the folder lets the first run go on with an empty device list; a null
            // DevicePath is not handled here.
            if (!Directory.Exists(DevicePath))
            {
                Directory.CreateDirectory(DevicePath);
            }

            _devices = new List<VirtualCheckDevice>();

            // Only DLLs exactly one level below DevicePath are searched; DLLs at the root or
            // nested deeper are ignored.
            foreach (var deviceSubDir in Directory.GetDirectories(DevicePath))
            {
                foreach (var deviceDll in Directory.GetFiles(deviceSubDir, "*.dll"))
                {                    
                    // Any exception while loading one DLL is swallowed, so one bad file does not
                    // stop the others from being listed.
                    try
                    {
                        var device = new DeviceLoader<IVirtualCheckDevice>(deviceDll).CreateObject();
                        if (device != null)
                        {
                            VirtualCheckDevice virtualDevice = new VirtualCheckDevice();
                            // Entries are matched by display name later, so if two devices share a
                            // name, the first one loaded wins in both lookups.
                            clbDevices.Items.Add(device.DeviceName);

                            virtualDevice.IDevice = device;
                            virtualDevice.FilePath = deviceDll;
                            _devices.Add(virtualDevice);
                        }
                    }
                    catch (Exception)
                    {
                    }
                }
            }

            if (Settings.CheckDeviceAssemblyPath != null)
            {
                // CheckItem fires ItemCheck, which unchecks every other entry.
                CheckItem(GetDeviceName(Settings.CheckDeviceAssemblyPath));
            }
            // A missing (null) setting is treated as off.
            ckbAutoStart.Checked = Settings.AutomaticallyStartCheckDevice.GetValueOrDefault(false);
        }

        public void Save()
        {
            // Starts empty, so when nothing is checked the saved path stays "".
            Settings.CheckDeviceAssemblyPath = "";
            for (int x = 0; x < clbDevices.Items.Count; x++)
            {
                if (clbDevices.GetItemCheckState(x) == CheckState.Checked)
                {
                    Settings.CheckDeviceAssemblyPath = GetFilePath(clbDevices.GetItemText(clbDevices.Items[x]));
                    break;
                }
            }

            if (Settings.CheckDeviceAssemblyPath == "")
            {
                // Auto-start is forced off when no device is selected.
                Settings.AutomaticallyStartCheckDevice = false;
            }
            else
            {
                Settings.AutomaticallyStartCheckDevice = ckbAutoStart.Checked;
            }
        }

        /// <summary>
        /// Keeps at most one item checked: all other items are set Unchecked, whether e.Index is
        /// being checked or unchecked.
        /// </summary>
        private void clbDevices_ItemCheck(object sender, ItemCheckEventArgs e)
        {
            for (int x = 0; x < clbDevices.Items.Count; x++)
            {
                if (x != e.Index)
                {
                    clbDevices.SetItemCheckState(x, CheckState.Unchecked);
                }
            }
        }

        private string GetFilePath(string deviceName)
        {
            foreach (VirtualCheckDevice device in _devices)
            {
                if (device.IDevice.DeviceName == deviceName)
                {
                    // Lowercases the path and strips the lowercased base directory, e.g. base
                    // "c:\app\" and file "C:\App\Devices\A\a.dll" give "devices\a\a.dll".
                    return device.FilePath.ToLower().Replace(AppDomain.CurrentDomain.BaseDirectory.ToLower(), "");
                }
            }
            return "";
        }

        private string GetDeviceName(string filePath)
        {
            foreach (VirtualCheckDevice device in _devices)
            {
                // Uses the same lowercase-and-strip rule as GetFilePath and lowercases the input
                // too, so a saved path finds its device again.
                if (device.FilePath.ToLower().Replace(AppDomain.CurrentDomain.BaseDirectory.ToLower(), "") == filePath.ToLower())
                {
                    return device.IDevice.DeviceName;
                }
            }
            return "";
        }

        private void CheckItem(string deviceName)
        {
            for (int x = 0; x < clbDevices.Items.Count; x++)
            {
                // When deviceName is "" because no path matched, nothing is checked unless an
                // item's text is also empty.
                if (clbDevices.GetItemText(clbDevices.Items[x]) == deviceName)
                {
                    clbDevices.SetItemCheckState(x, CheckState.Checked);
                    break;
                }
            }
        }
    }
}
