/*
 * Reads and writes key/value settings in a config file that must sit beside the executing
 * assembly, and uses them to persist a form's location and window state. Every read and every
 * write reopens the file through GetConfigSection, so values reflect what is on disk. A static
 * lock guards opening and saving; since locks are reentrant, WriteAppSetting can call
 * GetConfigSection while already holding it.
 */
using System;
using System.Configuration;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using EquinoxL5300EMV.API.Models;


namespace EquinoxL5300EMV.API
{
  public class ConfigHelper
  {
    private const string CONFIG_FILE_NAME = "EquinoxL5300EMV.API.dll.config";
    private static object _locker = new object();
    /// <summary>
    /// The configuration GetConfigSection opened last, saved by WriteAppSetting under the same lock.
    /// </summary>
    private static System.Configuration.Configuration _lastConfiguration;
    
    public static bool ReadAppSettingAsBool(string sKey)
    {
      // Any value other than empty, "0" or "false" (trimmed, case ignored) counts as true, so "no"
      // or "off" returns true.
      bool retVal = false;
      string s = ReadAppSetting(sKey) ?? "";
      if (s != "" && s.Trim() != "0" && s.ToLower().Trim() != "false")
      {
        retVal = true;
      }
      return retVal;
    }
    
    public static int ReadAppSettingAsInt(string sKey)
    {
      // Parses as decimal and truncates toward zero, so "12.7" gives 12; a missing or non-numeric
      // value gives 0, and a value outside the int range makes decimal.ToInt32 throw.
      int retVal = 0;
      string s = ReadAppSetting(sKey) ?? "";
      if (s != "" && IsNumeric(s))
        retVal = decimal.ToInt32(decimal.Parse(s));
      return retVal;
    }

    public static bool IsNumeric(string sText)
    {
      bool bRetVal = false;
      decimal decText = 0;
      if (decimal.TryParse(sText, out decText))
        bRetVal = true;
      return bRetVal;
    }

    public static string ReadAppSetting(string sKey)
    {
      string retVal = "";
      // The cast assumes the default section resolves to an AppSettingsSection; a missing key
      // leaves the empty-string result.
      AppSettingsSection appConfigSection = (AppSettingsSection)GetConfigSection();
      var appSettings = appConfigSection.Settings;
      KeyValueConfigurationElement keyValueElement = appSettings[sKey];
      if (keyValueElement != null)
        retVal = keyValueElement.Value;
      return retVal;
    }

    public static void WriteAppSetting(string sKey, string sValue)
    {
      // Holding the lock across open, change and save keeps another writer from replacing
      // _lastConfiguration before Save runs.
      lock (_locker)
      {
        AppSettingsSection appConfigSection = (AppSettingsSection)GetConfigSection();
        var appSettings = appConfigSection.Settings;
        KeyValueConfigurationElement keyValueElement = appSettings[sKey];
        if (keyValueElement != null)
          keyValueElement.Value = sValue;
        else
          appSettings.Add(sKey, sValue);
        // Save writes the whole file on every call, so each setting costs one disk write. It goes
        // through the configuration the section came from: Mono has no
        // ConfigurationElement.CurrentConfiguration.
        _lastConfiguration.Save();
      }
    }
    
    public static ConfigurationSection GetConfigSection()
    {
      return GetConfigSection("");
    }

    public static ConfigurationSection GetConfigSection(string sSectionName)
    {
      ConfigurationSection retVal = null;
      if (sSectionName == "") sSectionName = "appSettings";
      string s = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
      // The path joins the assembly's directory with a backslash; a missing file throws instead of
      // yielding a section.
      string sFileName = s + @"\" + CONFIG_FILE_NAME;
      if (File.Exists(sFileName))
      {
        var configMap = new ExeConfigurationFileMap() { ExeConfigFilename = sFileName };
        lock (_locker)
        {
          System.Configuration.Configuration config = ConfigurationManager.OpenMappedExeConfiguration(configMap, ConfigurationUserLevel.None);
          _lastConfiguration = config;
          retVal = (ConfigurationSection)config.GetSection(sSectionName);
        }
      }
      else
      {
        throw new ApplicationException(sFileName + " is missing");
      }
      return retVal;
    }

    
    #region Form Position
    internal static void SaveFormPosition(string sName, FormDataToPersist formDataToPersist)
    {
      WriteAppSetting(sName + ".X", formDataToPersist.Location.X.ToString());
      WriteAppSetting(sName + ".Y", formDataToPersist.Location.Y.ToString());
      // A minimized state is stored as Normal so the form is not restored minimized; this also
      // changes the caller's object.
      if (formDataToPersist.WindowState == FormWindowState.Minimized)
        formDataToPersist.WindowState = FormWindowState.Normal;
      WriteAppSetting(sName + ".WindowState", formDataToPersist.WindowState.ToString());
    }
    
    internal static FormDataToPersist RestoreFormPosition(string sName)
    {
      FormDataToPersist retVal = new FormDataToPersist();
      Point point = new Point();
      point.X = ConfigHelper.ReadAppSettingAsInt(sName + ".X");
      point.Y = ConfigHelper.ReadAppSettingAsInt(sName + ".Y");
      // Missing coordinates read as 0. Values below the virtual screen's origin snap to it, and
      // values beyond its width or height move to the middle, e.g. X 2500 on a 1920-wide screen
      // becomes 960.
      if (point.X < SystemInformation.VirtualScreen.X) point.X = SystemInformation.VirtualScreen.X;
      if (point.X > SystemInformation.VirtualScreen.Width) point.X = SystemInformation.VirtualScreen.Width / 2;
      if (point.Y < SystemInformation.VirtualScreen.Y) point.Y = SystemInformation.VirtualScreen.Y;
      if (point.Y > SystemInformation.VirtualScreen.Height) point.Y = SystemInformation.VirtualScreen.Height / 2;
      retVal.Location = point;
      string s = ConfigHelper.ReadAppSetting(sName + ".WindowState");
      // Enum.Parse throws if the stored text is not a FormWindowState name; an empty value leaves
      // the state as constructed.
      if (s != "") retVal.WindowState = (FormWindowState)System.Enum.Parse(typeof(FormWindowState), s);
      return retVal;
    }
    #endregion
  }
}
