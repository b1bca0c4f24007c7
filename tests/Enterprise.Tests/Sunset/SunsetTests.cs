/*
 * Tests that reach frmSunset's private members by reflection. They run on a form built with
 * GetUninitializedObject, with its Log set to an in-memory list. The shared Default settings
 * object holds the Deadline and Reminder dates. The tests write those dates before calling
 * DoSunset or SetSunset, and reload them to see what SetSunset saved. Other tests cover
 * TransferSettings, which merges a SED1 settings section into a SED2 Settings document. They also
 * cover where SED1 finds its user.config, how installer exit codes map to result views, and
 * SED1SDKProcessor.Install reporting -1 when its package file is absent.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Reflection;
using System.Runtime.Serialization;
using System.Xml;
using CommonCL;
using Installer;
using SED1Sunset;
using Xunit;

namespace Enterprise.Tests.Sunset
{
    /// <summary>
    /// The sunset wizard's rules, called on a form whose constructor has not run (it would show
    /// the window or exit the process).
    /// </summary>
    public class SunsetTests
    {
        /// <summary>
        /// Keeps log entries in a list instead of writing them anywhere, so the form and processors
        /// can log during tests.
        /// </summary>
        private class ListLog : IEventLog
        {
            public readonly List<string> Entries = new List<string>();

            public void WriteEntry(string entry)
            {
                Entries.Add(entry);
            }
        }

        /// <summary>
        /// The binding flags used for every private instance field, property and method the tests
        /// reach.
        /// </summary>
        private const BindingFlags Private = BindingFlags.NonPublic | BindingFlags.Instance;

        /// <summary>
        /// The form's settings class is found by its type name in the form's assembly. Its static
        /// Default is the same object the form reads and saves.
        /// </summary>
        private static readonly ApplicationSettingsBase _settings = (ApplicationSettingsBase)typeof(frmSunset).Assembly
            .GetType("SED1Sunset.Properties.Settings").GetProperty("Default").GetValue(null);

        private static frmSunset NewForm()
        {
            // GetUninitializedObject creates the form without running its constructor, so every
            // field starts at its default value.
            frmSunset form = (frmSunset)FormatterServices.GetUninitializedObject(typeof(frmSunset));
            // This stops the finalizer from later running cleanup on a form whose constructor
            // never set it up.
            GC.SuppressFinalize(form);
            // The methods under test write to Log, so it must be set before any of them is called.
            typeof(frmSunset).GetField("Log", Private).SetValue(form, new ListLog());
            return form;
        }

        private static object Call(object target, string name, params object[] args)
        {
            // Invoke wraps any exception the method throws in a TargetInvocationException.
            return target.GetType().GetMethod(name, Private).Invoke(target, args);
        }

        private static bool DoSunset(frmSunset form)
        {
            return (bool)typeof(frmSunset).GetProperty("DoSunset", Private).GetValue(form);
        }

        [Theory]
        [InlineData(30, 5, false)]
        [InlineData(0, 5, true)]
        [InlineData(-3, 5, true)]
        [InlineData(30, 0, true)]
        [InlineData(30, -1, true)]
        [InlineData(30, null, true)]
        public void WizardShowsFromTheDeadlineOrReminderOrOnFirstLaunch(int deadlineDays, int? reminderDays, bool shown)
        {
            _settings["Deadline"] = DateTime.Today.AddDays(deadlineDays);
            // A null reminderDays stores 9999-12-31, the last day DateTime holds. With a 30-day
            // deadline the wizard still shows, which is the case the test calls first launch.
            _settings["Reminder"] = reminderDays.HasValue ? DateTime.Today.AddDays(reminderDays.Value) : new DateTime(9999, 12, 31);

            Assert.Equal(shown, DoSunset(NewForm()));
        }

        /// <summary>
        /// The cases show the rule: 29 or more days to the deadline gives a reminder in 14 days, 15
        /// to 28 gives 7, and 14 or fewer, including a passed deadline, gives 2.
        /// </summary>
        [Theory]
        [InlineData(40, 14)]
        [InlineData(29, 14)]
        [InlineData(28, 7)]
        [InlineData(15, 7)]
        [InlineData(14, 2)]
        [InlineData(-5, 2)]
        public void RemindLaterSavesTheNextReminderByDaysToDeadline(int deadlineDays, int reminderDays)
        {
            _settings["Deadline"] = DateTime.Today.AddDays(deadlineDays);
            _settings["Reminder"] = new DateTime(9999, 12, 31);
            frmSunset form = NewForm();

            Call(form, "SetSunset");

            // Deferred until the reminder, unless the deadline has passed.
            Assert.Equal(deadlineDays <= 0, DoSunset(form));
            // Reload drops the in-memory values and rereads the stored ones. This proves SetSunset
            // saved the reminder rather than only setting it.
            _settings.Reload();
            Assert.Equal(DateTime.Today.AddDays(reminderDays), (DateTime)_settings["Reminder"]);
        }

        [Fact]
        public void SettingsTransferRenamesMappedNamesAndSkipsExceptionsAndEmptyValues()
        {
            XmlDocument sed1 = new XmlDocument();
            // A SED1 settings section holding the names to be renamed, the ones to be skipped, and
            // an empty LogDirectory value.
            sed1.LoadXml("<BrimeVia.Properties.Settings>"
                + "<setting name=\"CurrentCaptureDeviceFilePath\" serializeAs=\"String\"><value>C:\\Devices\\swipe.dll</value></setting>"
                + "<setting name=\"ShowCaptureDevicePromptOnLoad\" serializeAs=\"String\"><value>True</value></setting>"
                + "<setting name=\"CheckDeviceDeviceFilePath\" serializeAs=\"String\"><value>C:\\Devices\\check.dll</value></setting>"
                + "<setting name=\"SettingsHaveBeenSetByUser\" serializeAs=\"String\"><value>True</value></setting>"
                + "<setting name=\"Trace\" serializeAs=\"String\"><value>False</value></setting>"
                + "<setting name=\"ModuleId\" serializeAs=\"String\"><value>42</value></setting>"
                + "<setting name=\"DataExtensions\" serializeAs=\"String\"><value>x</value></setting>"
                + "<setting name=\"AutomaticallyStartDataExtensions\" serializeAs=\"String\"><value>True</value></setting>"
                + "<setting name=\"LogDirectory\" serializeAs=\"String\"><value /></setting>"
                + "</BrimeVia.Properties.Settings>");
            // The document SED2.UserConfigFile creates.
            XmlDocument sed2 = new XmlDocument();
            sed2.LoadXml("<?xml version=\"1.0\" encoding=\"utf-16\"?><Settings xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"><Trace>true</Trace></Settings>");

            // TransferSettings returns the merged document. The root of that document is the SED2
            // Settings element.
            XmlDocument merged = (XmlDocument)Call(NewForm(), "TransferSettings", sed1, sed2);

            XmlNode root = merged.DocumentElement;
            // Settings with no SED2 counterpart, or with an empty value, do not appear in the
            // merged root. CurrentCaptureDeviceFilePath is also absent because it was renamed.
            foreach (string skipped in new[] { "ModuleId", "DataExtensions", "AutomaticallyStartDataExtensions", "LogDirectory", "CurrentCaptureDeviceFilePath" })
            {
                Assert.Null(root.SelectSingleNode(skipped));
            }
            Assert.Equal("true", root.SelectSingleNode("UseUserSettings").InnerText);
            Settings settings = Serializer<Settings>.FromString(merged.OuterXml);
            // SED1's False for Trace overwrites the true already present in the SED2 document.
            Assert.False(settings.Trace);
            Assert.True(settings.UseUserSettings);
            Assert.True(settings.AutomaticallyStartCreditCardDevice);
            // The swipe path from CurrentCaptureDeviceFilePath ends up in
            // CreditCardDeviceAssemblyPath, and the check path in CheckDeviceAssemblyPath.
            Assert.Equal("C:\\Devices\\swipe.dll", settings.CreditCardDeviceAssemblyPath);
            Assert.Equal("C:\\Devices\\check.dll", settings.CheckDeviceAssemblyPath);
        }

        [Fact]
        public void Sed1SettingsAreReadFromItsOwnApplicationsUserConfig()
        {
            // This builds a fresh data folder with a GUID name under
            // LocalApplicationData\Apps\2.0\Data, which the SED1 lookup searches.
            string folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Apps", "2.0", "Data", Guid.NewGuid().ToString("N"));
            string sed1 = "<configuration><userSettings><BrimeVia.Properties.Settings /></userSettings></configuration>";
            Directory.CreateDirectory(Path.Combine(folder, "other"));
            // A user.config whose userSettings holds another application's section. It must not be
            // taken as SED1's.
            File.WriteAllText(Path.Combine(folder, "other", "user.config"), "<configuration><userSettings><Other.Properties.Settings /></userSettings></configuration>");
            try
            {
                // With only the other application's file present, no user config is found.
                Assert.Null(new SED1(new ListLog()).UserConfigFile);
                Directory.CreateDirectory(Path.Combine(folder, "sed1"));
                File.WriteAllText(Path.Combine(folder, "sed1", "user.config"), sed1);
                // Once a user.config with the BrimeVia section exists, UserConfigFile points to
                // that exact file.
                Assert.Equal(sed1, File.ReadAllText(new SED1(new ListLog()).UserConfigFile));
            }
            finally
            {
                // The recursive delete removes both user.config files and their folders.
                Directory.Delete(folder, true);
            }
        }

        /// <summary>
        /// The cases are Windows Installer exit codes. 0, 1638 and 3010 map to success, 1602 maps
        /// to cancelled, and 1603 or any other code maps to failure. The isUninstall flag picks the
        /// Install or Uninstall form of each view.
        /// </summary>
        [Theory]
        [InlineData(0, false, "InstallSuccess")]
        [InlineData(1638, false, "InstallSuccess")]
        [InlineData(3010, true, "UninstallSuccess")]
        [InlineData(1602, false, "InstallCancelled")]
        [InlineData(1602, true, "UninstallCancelled")]
        [InlineData(1603, false, "InstallFailure")]
        [InlineData(-1, true, "UninstallFailure")]
        public void ExitCodesMapToResultViews(int exitCode, bool isUninstall, string view)
        {
            Assert.Equal(view, Call(NewForm(), "GetViewFromExitCode", exitCode, isUninstall).ToString());
        }

        [Fact]
        public void SdkInstallWithoutTheDownloadedPackageReportsMinusOne()
        {
            // code starts at 0, so a final value of -1 shows that the callback ran and reported
            // the failure.
            int code = 0;
            SED1SDKProcessor sdk = new SED1SDKProcessor(new ListLog());

            // Install takes the package path and a callback that receives the exit code. A path
            // that does not exist leads to -1.
            sdk.GetType().GetMethod("Install", Private).Invoke(sdk, new object[] { "/nonexistent/setup.msi", new Action<int>(c => code = c) });

            Assert.Equal(-1, code);
        }
    }
}
