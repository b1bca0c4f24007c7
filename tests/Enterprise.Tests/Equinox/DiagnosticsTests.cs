using System;
using System.Reflection;
using System.Windows.Forms;
using EquinoxL5300EMV.API;
using FPEINTERFACELib;
using Xunit;

namespace Enterprise.Tests.Equinox
{
    [Collection("Equinox terminal")]
    public class DiagnosticsTests
    {
        [Theory]
        [InlineData("KernelVersion", "EMVL2_L5300_5.10.06_7", "")]
        [InlineData("KernelVersion", "EMVL2_L5300_5.10.05_9", "The terminal's kernel version 51005 is below the required 5.1006.")]
        [InlineData("KernelVersion", "EMVL2_L5300_5.10.06_6", "The terminal's kernel version 51006_6 is below the required 5.1006_7.")]
        [InlineData("OsBootVersion", "OS-L53-1.04-20170322-R", "MIN_TERMINAL_OS_VER_DATE: the terminal's version 20170322 is below the required 20180101.")]
        [InlineData("FpeMinorVersion", "2", "MIN_TERMINAL_FPE_MINOR_VER: the terminal's version 2 is below the required 3.")]
        public void DiagnosticsCheckTheTerminalVersionsAgainstTheMinimums(string setting, string value, string details)
        {
            EquinoxTerminal.Prepare();
            typeof(TerminalSimulator).GetProperty(setting).SetValue(null, value);

            frmSettings.ShowForm();
            Form form = null;
            EquinoxTerminal.WaitFor(() => (form = (Form)Field(typeof(frmSettings), "_form", null)) != null && form.IsHandleCreated);
            // The forms version is the last check.
            EquinoxTerminal.WaitFor(() => Text(form, "txtFormsVer") != "");
            string text = Text(form, "txtDetails");
            frmSettings.CloseForm();
            // A later ShowForm would dispose this closed form through Invoke, which Mono refuses
            // once the window is gone (Windows does not invoke then): the next case starts afresh.
            EquinoxTerminal.WaitFor(() => form.IsDisposed);
            typeof(frmSettings).GetField("_form", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);

            // The window writes "No errors" on connecting and appends each failed check to it.
            Assert.Equal("No errors" + details, text.Trim());
        }

        private static string Text(Form form, string control)
        {
            return (string)form.Invoke(new Func<string>(() => ((Control)Field(typeof(frmSettings), control, form)).Text));
        }

        private static object Field(Type type, string name, object instance)
        {
            return type.GetField(name, BindingFlags.NonPublic | BindingFlags.Static | BindingFlags.Instance).GetValue(instance);
        }
    }
}
