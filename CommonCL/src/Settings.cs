using System.IO;
using System.Text;
using System.Xml.Serialization;

namespace CommonCL
{
    /// <summary>
    /// The desktop module's settings: the `Settings` XML document of its settings file
    /// (`CytaNixDesktop.settings` under the local application data folder; the sunset wizard
    /// creates it and merges the old program's settings into it). Elements the class has no
    /// property for are ignored when read.
    /// </summary>
    [XmlRoot("Settings")]
    public partial class Settings
    {
        private string _fileName;

        /// <summary>
        /// True when log entries are written.
        /// </summary>
        public bool Trace { get; set; }

        /// <summary>
        /// True once the user has set the settings (then the profile's device settings do not
        /// replace them).
        /// </summary>
        public bool UseUserSettings { get; set; }

        /// <summary>
        /// The path of the credit-card device plug-in assembly.
        /// </summary>
        public string CreditCardDeviceAssemblyPath { get; set; }

        /// <summary>
        /// Whether the credit-card device starts by itself; null when never set.
        /// </summary>
        public bool? AutomaticallyStartCreditCardDevice { get; set; }

        /// <summary>
        /// The path of the check device plug-in assembly.
        /// </summary>
        public string CheckDeviceAssemblyPath { get; set; }

        /// <summary>
        /// Reads the settings from <paramref name="fileName"/>; a missing file gives the defaults.
        /// <see cref="Save"/> writes back to the same file.
        /// </summary>
        public static Settings Load(string fileName)
        {
            Settings settings = File.Exists(fileName)
                ? Serializer<Settings>.FromString(File.ReadAllText(fileName))
                : new Settings();
            settings._fileName = fileName;
            return settings;
        }

        /// <summary>
        /// Writes the settings to the file they were loaded from, in UTF-16 as the document declares.
        /// </summary>
        public void Save()
        {
            File.WriteAllText(_fileName, Serializer<Settings>.ToString(this), Encoding.Unicode);
        }
    }
}
