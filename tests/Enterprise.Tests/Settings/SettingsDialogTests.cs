/*
 * Opens the settings dialog in the test process and works it like a user. SettingsDialogHost loads
 * settings from a temp file of its own, shows the form, selects tree pages, finds the visible
 * control by name, and while an action runs it closes the message boxes that open and records
 * their text. The tests check that a card reader is refused alongside an EMV terminal, that
 * gateway accounts are added, marked default and removed, and that choosing the terminal opens its
 * diagnostics only when its COM class key is in the registry.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using CommonCL;
using Enterprise.Tests.Controls;
using Microsoft.Win32;
using NorvaRen.VAN;
using SettingsCtrlCL;
using Xunit;

namespace Enterprise.Tests.SettingsDialog
{
    [Collection("WinForms")]
    public class SettingsDialogTests : SettingsDialogHost
    {

        [Theory]
        [InlineData(false, "TORDALOR.SwipeTerminal", true)]
        [InlineData(true, "TORDALOR.SwipeTerminal", false)]
        [InlineData(true, null, true)]
        public void OkSavesTheChosenDevicesButNotACardReaderWithAnEmvTerminal(bool cardReader, string terminal, bool saved)
        {
            // A copy of this test assembly under Devices/CreditCard is what lists "Simulated card
            // reader" in the dialog; the folder is deleted in finally.
            string plugIn = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Devices", "CreditCard", "SettingsSim", "Enterprise.Tests.dll");
            Directory.CreateDirectory(Path.GetDirectoryName(plugIn));
            File.Copy(typeof(SimCardDevice).Assembly.Location, plugIn, true);
            try
            {
                using (frmSettings form = Open())
                {
                    CheckedListBox cards = Page<CheckedListBox>(form, "clbDevices");
                    cards.SetItemChecked(cards.Items.IndexOf("Simulated card reader"), cardReader);
                    Select(form, "EMV devices");
                    // Found again after Select, because the EMV page has its own visible control
                    // of the same name.
                    CheckedListBox terminals = Page<CheckedListBox>(form, "clbDevices");
                    if (terminal != null)
                    {
                        terminals.SetItemChecked(terminals.Items.IndexOf(terminal), true);
                    }

                    // OK opens exactly one message box, recorded in _messages: the restart notice
                    // when saved, the EMV and non-EMV conflict otherwise.
                    Answering(() => Page<Button>(form, "btnOk").PerformClick());

                    Assert.Equal(saved, File.Exists(_file));
                    Assert.Equal(saved, form.Restart);
                    Assert.StartsWith(saved ? "You must restart" : "EMV and Non EMV devices cannot be configured together", _messages.Single());
                }
                if (saved)
                {
                    CommonCL.Settings again = CommonCL.Settings.Load(_file);
                    // With no terminal ticked, the saved module name is empty rather than null.
                    Assert.Equal(terminal ?? string.Empty, again.TerminalModuleName);
                    Assert.Equal(cardReader, again.CreditCardDeviceAssemblyPath.EndsWith("Enterprise.Tests.dll"));
                }
            }
            finally
            {
                Directory.Delete(Path.GetDirectoryName(plugIn), true);
            }
        }

        [Fact]
        public void GatewayAccountsAreAddedAndRemovedWithOneDefault()
        {
            using (frmSettings form = Open(5))
            {
                Select(form, "Gateway accounts");
                foreach (string id in new[] { "M1", "M2", "M3" })
                {
                    // Each Add opens the account dialog, which the answer fills with id and key
                    // and accepts.
                    Answering(() => Page<Button>(form, "btnAdd").PerformClick(), dialog =>
                    {
                        dialog.Controls.Find("txtGatewayID", true)[0].Text = id;
                        dialog.Controls.Find("txtGatewayKey", true)[0].Text = "K" + id;
                        ((Button)dialog.AcceptButton).PerformClick();
                    });
                }
                CheckedListBox accounts = Page<CheckedListBox>(form, "clbAccounts");
                // M1 and M2 are checked and M3 is removed; the saved array shows only M2 as
                // default, the last one checked.
                accounts.SetItemChecked(0, true);
                accounts.SetItemChecked(1, true);
                accounts.SelectedIndex = 2;
                Page<Button>(form, "btnRemove").PerformClick();

                Answering(() => Page<Button>(form, "btnOk").PerformClick());
                // No device changed on fresh settings: no restart is asked for.
                Assert.False(form.Restart);
            }

            GatewayAccountSetting[] saved = Serializer<GatewayAccountSetting[]>.FromString(CommonCL.Settings.Load(_file).GatewayAccounts);
            Assert.Equal(new[] { "M1 KM1 False", "M2 KM2 True" }, saved.Select(a => a.GatewayID + " " + a.GatewayKey + " " + a.IsDefault));
        }
    }

    /// <summary>
    /// With the Equinox module's tests, which share its terminal link and diagnostics window.
    /// </summary>
    [Collection("Equinox terminal")]
    public class SettingsEquinoxTests : SettingsDialogHost
    {
        /// <summary>
        /// A key under HKEY_CLASSES_ROOT that the test creates or leaves absent, and removes again
        /// in finally.
        /// </summary>
        private const string EquinoxClass = @"Wow6432Node\CLSID\{97D4B07E-6A78-11D5-95B0-0008C7E92339}";

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void EquinoxTerminalOpensItsDiagnosticsWhenItsComClassIsRegistered(bool registered)
        {
            Equinox.EquinoxTerminal.Prepare();
            if (registered)
            {
                Registry.ClassesRoot.CreateSubKey(EquinoxClass).Close();
            }
            try
            {
                using (frmSettings form = Open())
                {
                    Select(form, "EMV devices");
                    CheckedListBox terminals = Page<CheckedListBox>(form, "clbDevices");
                    int equinox = terminals.Items.IndexOf("TORDALOR.Equinox.5300.EMV");
                    terminals.SetItemChecked(equinox, true);
                    // The page writes the choice to the shared settings, the dialog reads its own.
                    GlobalVariables._settings = form.Settings;
                    // Selecting the item is what makes the page look for the class and write the
                    // log entry checked next.
                    terminals.SelectedIndex = equinox;

                    Assert.Contains(registered ? "Found L5300 CLSIDs" : "Unable to find L5300 CLSIDs", _log.Entries);
                    EquinoxL5300EMV.API.frmSettings shown = null;
                    // Polls every 50 ms, up to five seconds when the form should appear and a
                    // quarter second when it should not.
                    for (int i = 0; i < (registered ? 100 : 5) && shown == null; i++)
                    {
                        Thread.Sleep(50);
                        shown = Application.OpenForms.OfType<EquinoxL5300EMV.API.frmSettings>().FirstOrDefault();
                    }
                    Assert.Equal(registered, shown != null);
                    if (shown != null)
                    {
                        // As the module's own tests leave it: closed, and no form left for the next
                        // ShowForm.
                        EquinoxL5300EMV.API.frmSettings.CloseForm();
                        Equinox.EquinoxTerminal.WaitFor(() => shown.IsDisposed);
                        typeof(EquinoxL5300EMV.API.frmSettings).GetField("_form", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
                    }
                }
            }
            finally
            {
                if (registered)
                {
                    // Removed even if an assert fails, so the other case starts without the key.
                    Registry.ClassesRoot.DeleteSubKeyTree(EquinoxClass);
                }
            }
        }
    }

    /// <summary>
    /// Opens the settings dialog over settings in a file of their own and answers its windows.
    /// </summary>
    public abstract class SettingsDialogHost : IDisposable
    {
        /// <summary>
        /// A new file name per instance, so each test starts from the settings Load gives for a
        /// file that does not exist yet.
        /// </summary>
        protected readonly string _file = Path.Combine(Path.GetTempPath(), "settings" + Guid.NewGuid().ToString("N") + ".settings");
        protected readonly RecordingLog _log = new RecordingLog();
        protected readonly List<string> _messages = new List<string>();

        public void Dispose()
        {
            File.Delete(_file);
        }

        /// <summary>
        /// The dialog over fresh settings (kept in a file of their own), with the given module features.
        /// </summary>
        protected frmSettings Open(params int[] features)
        {
            CommonCL.Settings settings = CommonCL.Settings.Load(_file);
            // The shared GlobalVariables._settings and the form get the same object, so what the
            // pages write is what the dialog saves.
            GlobalVariables._settings = settings;
            frmSettings form = new frmSettings
            {
                Settings = settings,
                Log = _log,
                CytaNixModule = new VanRequest_v1.CytaNixModuleType(),
                ModuleFeatures = features.Select(id => new VanResponse_v1.CytaNixModuleFeeatureType { FeatureID = id, Active = true }).ToArray()
            };
            form.Show();
            // Lets the form finish loading before the caller looks for controls.
            Application.DoEvents();
            return form;
        }

        protected static void Select(frmSettings form, string node)
        {
            TreeView tree = form.Controls.OfType<TreeView>().Single();
            tree.SelectedNode = tree.Nodes.Find(node, true)[0];
            Application.DoEvents();
        }

        protected static T Page<T>(frmSettings form, string name) where T : Control
        {
            // Several pages hold controls of the same name; the first visible one belongs to the
            // page on show.
            return (T)form.Controls.Find(name, true).First(c => c.Visible);
        }

        /// <summary>
        /// Runs <paramref name="action"/> answering the windows it opens: message boxes are recorded
        /// and closed, other dialogs are handed to <paramref name="answer"/>.
        /// </summary>
        protected void Answering(Action action, Action<Form> answer = null)
        {
            // Reads a message box's text from a non-public field of the internal message box form
            // by reflection.
            FieldInfo text = typeof(MessageBox).GetNestedType("MessageBoxForm", BindingFlags.NonPublic).GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance);
            // Forms already open are marked seen, so only windows opened during the action are
            // answered, each once.
            HashSet<Form> seen = new HashSet<Form>(Application.OpenForms.Cast<Form>());
            using (System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer { Interval = 50 })
            {
                timer.Tick += (sender, e) =>
                {
                    // The timer ticks on this thread's message loop, which keeps running while the
                    // action sits in a modal dialog; ToArray copies the list because closing a
                    // form changes OpenForms.
                    foreach (Form form in Application.OpenForms.Cast<Form>().Where(f => f.Visible && seen.Add(f)).ToArray())
                    {
                        if (text.DeclaringType.IsInstanceOfType(form))
                        {
                            _messages.Add((string)text.GetValue(form));
                            form.Close();
                        }
                        else
                        {
                            answer(form);
                        }
                    }
                };
                timer.Start();
                // The timer is disposed once the action returns, so it stops answering windows.
                action();
            }
        }

        protected sealed class RecordingLog : IEventLog
        {
            /// <summary>
            /// Every entry is kept in order for the tests to search.
            /// </summary>
            public List<string> Entries { get; } = new List<string>();

            public void WriteEntry(string entry)
            {
                Entries.Add(entry);
            }
        }
    }
}
