using System.Reflection;
using System.Windows.Forms;
using Xunit.Sdk;

[assembly: Enterprise.Tests.WindowThread]

namespace Enterprise.Tests
{
    /// <summary>
    /// Mono's WindowsFormsSynchronizationContext posts to the thread that first made a control (in
    /// the program its one window thread). Before each test, that is the test's thread, not a thread
    /// a module started for its own window and may have ended.
    /// </summary>
    [System.AttributeUsage(System.AttributeTargets.Assembly)]
    sealed class WindowThreadAttribute : BeforeAfterTestAttribute
    {
        private static readonly FieldInfo _control = typeof(WindowsFormsSynchronizationContext).GetField("invoke_control", BindingFlags.NonPublic | BindingFlags.Static);

        public override void Before(MethodInfo methodUnderTest)
        {
            System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(WindowsFormsSynchronizationContext).TypeHandle);
            Control control = (Control)_control.GetValue(null);
            if (control == null || control.InvokeRequired)
            {
                control = new Control();
                control.CreateControl();
                _control.SetValue(null, control);
            }
        }
    }
}
