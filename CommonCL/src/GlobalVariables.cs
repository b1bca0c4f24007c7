using System;
using System.Collections.Generic;
using OriginatorType = NorvaRen.VAN.VanRequest_v1.VirtualCheckPaymentType.OriginatorType;
using OriginatorsUpdatedEventHandler = NorvaRen.VAN.VanRequest_v1.VirtualCheckPaymentType.OriginatorsUpdatedEventHandler;

namespace CommonCL
{
    /// <summary>
    /// State shared by the whole desktop module: its settings, the devices in use and the
    /// check originators of the merchant.
    /// </summary>
    public static partial class GlobalVariables
    {
        /// <summary>
        /// The kinds of card device in use, combined as flags. The IDTech SREDKey reader is a P2PE
        /// reader (its zip code, the vault's card-reader path) whose swipe goes to a swipe terminal
        /// module.
        /// </summary>
        [Flags]
        public enum enumDeviceType
        {
            V400 = 1,
            P2PE = 2,
            P2PEDevice = 4,
            SwipeTerminal = 8,
            IDTECH_SREDKEY = 16 | P2PE | P2PEDevice | SwipeTerminal
        }

        /// <summary>
        /// The terminal module names (the keys of the terminal modules).
        /// </summary>
        public const string PAXS300Name = "TORDALOR.PAX.S300";
        public const string MonerisIPP320Name = "TORDALOR.Moneris.IPP320";
        public const string IPP320P2PEName = "TORDALOR.Garlabex.IPP320P2PE";
        public const string IDTechAugustaName = "TORDALOR.IDTech.Augusta";

        /// <summary>
        /// The terminals the settings offer, separated by ';': the terminal modules that are built,
        /// and the Moneris iPP320, whose card device (device "5", loaded by the application
        /// profile's device_id) runs the terminal itself.
        /// </summary>
        public const string EMV_Devices = "TORDALOR.Ingenico.IPP320;" + IPP320P2PEName + ";TORDALOR.Equinox.5300.EMV;" + IDTechAugustaName + ";TORDALOR.SREDTerminal;TORDALOR.SwipeTerminal;" + MonerisIPP320Name;

        private static List<OriginatorType> _originators;

        /// <summary>
        /// The settings of the module, loaded at start.
        /// </summary>
        public static Settings _settings;

        /// <summary>
        /// The kinds of the card device in use.
        /// </summary>
        public static enumDeviceType DeviceType { get; set; }

        /// <summary>
        /// Raised with the new list whenever <see cref="Originators"/> is set.
        /// </summary>
        public static event OriginatorsUpdatedEventHandler OriginatorsUpdatedEvent;

        /// <summary>
        /// The merchant's check originators; null until they are known.
        /// </summary>
        public static List<OriginatorType> Originators
        {
            get { return _originators; }
            set
            {
                _originators = value;
                OriginatorsUpdatedEvent?.Invoke(value);
            }
        }
    }
}
