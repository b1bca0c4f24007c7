/*
 * Wraps a device object loaded from an assembly and forwards each capture call and property to it.
 * Deriving from MarshalByRefObject lets callers in another application domain use it through a
 * remote reference. CreateInstance has to run first, because every member reads _device, which
 * stays null until then.
 */
using System;
using CommonCL;

namespace VirtualCheckCtrlCL
{
    public class VirtualCheckDeviceProxy : MarshalByRefObject, IVirtualCheckDevice, IDeviceProxy
    {
        private IVirtualCheckDevice _device = null;

        public VirtualCheckDeviceProxy()
        {
        }


        /// <summary>
        /// Loads the device through DeviceLoader&lt;IVirtualCheckDevice&gt; from the given assembly
        /// and keeps it for the forwarding members; a second call replaces the held device.
        /// </summary>
        public void CreateInstance(string assembly)
        {
            DeviceLoader<IVirtualCheckDevice> loader = new DeviceLoader<IVirtualCheckDevice>(assembly);
            _device = loader.CreateObject();
        }


        #region IVirtualCheckDevice Members

        public int BeforeCaptureData(string args)
        {
            return _device.BeforeCaptureData(args);
        }


        public int CaptureData(string args)
        {
            return _device.CaptureData(args);
        }


        /// <summary>
        /// The ref argument carries any change the device makes to args back to the caller.
        /// </summary>
        public int AfterCaptureData(ref string args)
        {
            return _device.AfterCaptureData(ref args);
        }

        #endregion IVirtualCheckDevice Members


        #region IVirtualCheckProperties Members

        public string DeviceID
        {
            get { return _device.DeviceID; }
        }

        public string DeviceName
        {
            get { return _device.DeviceName; }
        }

        public string Data
        {
            get { return _device.Data; }
        }

        public string RoutingNumber
        {
            get { return _device.RoutingNumber; }
        }

        public string AccountNumber
        {
            get { return _device.AccountNumber; }
        }

        public string Message
        {
            get { return _device.Message; }
        }


        public string LogData
        {
            get { return _device.LogData; }
        }


        public bool EnableLogging
        {
            set { _device.EnableLogging = value; }
        }

        #endregion IVirtualCheckProperties Members

    }

}
