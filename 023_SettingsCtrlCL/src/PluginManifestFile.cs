using System;
using System.Data;
using System.IO;
using System.Linq;
using CommonCL;

namespace SettingsCtrlCL
{
    /// <summary>
    /// The manifest of the installed data extensions: a DataSet with one table `DataExtension`
    /// (Id, Name, Version, Enabled, Settings, Path), kept as `PluginManifest.xml` in the extension
    /// folder. The publisher starts from <see cref="DataExtensions"/> of it.
    /// </summary>
    public static class PluginManifestFile
    {
        /// <summary>
        /// The manifest's file name in the extension folder.
        /// </summary>
        public const string FileName = "PluginManifest.xml";

        /// <summary>
        /// Reads the manifest of <paramref name="extensionPath"/>; an empty one when there is none.
        /// </summary>
        public static DataSet Load(string extensionPath)
        {
            DataSet manifest = new DataSet("PluginManifest");
            DataTable table = manifest.Tables.Add("DataExtension");
            table.Columns.Add("Id", typeof(string));
            table.Columns.Add("Name", typeof(string));
            table.Columns.Add("Version", typeof(string));
            table.Columns.Add("Enabled", typeof(bool));
            table.Columns.Add("Settings", typeof(string));
            table.Columns.Add("Path", typeof(string));
            table.PrimaryKey = new[] { table.Columns["Id"] };
            string file = Path.Combine(extensionPath, FileName);
            if (File.Exists(file))
            {
                manifest.ReadXml(file);
            }
            return manifest;
        }

        /// <summary>
        /// Writes the manifest into <paramref name="extensionPath"/>.
        /// </summary>
        public static void Save(DataSet manifest, string extensionPath)
        {
            Directory.CreateDirectory(extensionPath);
            manifest.WriteXml(Path.Combine(extensionPath, FileName));
        }

        /// <summary>
        /// The row of the extension <paramref name="id"/>, or null.
        /// </summary>
        public static DataRow Find(DataSet manifest, string id)
        {
            return manifest.Tables["DataExtension"].Rows.Find(id);
        }

        /// <summary>
        /// The extension as the publisher takes it.
        /// </summary>
        public static DataExtensionSetting ToSetting(DataRow row)
        {
            return new DataExtensionSetting
            {
                Id = (string)row["Id"],
                Enabled = row["Enabled"] as bool? ?? false,
                Settings = row["Settings"] as string ?? string.Empty,
                Path = (string)row["Path"]
            };
        }

        /// <summary>
        /// The extensions of the manifest in <paramref name="extensionPath"/>, serialized as the
        /// publisher's DataExtensionSettings.
        /// </summary>
        public static string DataExtensions(string extensionPath)
        {
            DataExtensionSetting[] settings = Load(extensionPath).Tables["DataExtension"].Rows.Cast<DataRow>().Select(ToSetting).ToArray();
            return Serializer<DataExtensionSetting[]>.ToString(settings);
        }

        /// <summary>
        /// Records the extension just unpacked into `{extensionPath}/{id}`, disabled; its plug-in is
        /// `{id}.dll`, named relative to <paramref name="userDataPath"/> as the helper program
        /// finds it.
        /// </summary>
        public static void Add(DataSet manifest, string extensionPath, string userDataPath, string id, string name, string version)
        {
            string dll = Path.GetFullPath(Path.Combine(extensionPath, id, id + ".dll"));
            string root = Path.GetFullPath(userDataPath).TrimEnd(Path.DirectorySeparatorChar);
            string path = dll.StartsWith(root + Path.DirectorySeparatorChar, StringComparison.Ordinal) ? dll.Substring(root.Length) : dll;
            DataRow row = Find(manifest, id) ?? manifest.Tables["DataExtension"].Rows.Add(id);
            row["Name"] = name;
            row["Version"] = version;
            row["Enabled"] = false;
            row["Settings"] = string.Empty;
            row["Path"] = path;
        }

        /// <summary>
        /// Forgets the extension and deletes its folder.
        /// </summary>
        public static void Remove(DataSet manifest, string extensionPath, string id)
        {
            Find(manifest, id)?.Delete();
            manifest.AcceptChanges();
            string folder = Path.Combine(extensionPath, id);
            if (Directory.Exists(folder))
            {
                Directory.Delete(folder, true);
            }
        }
    }
}
