using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Xunit;
using Xunit.Sdk;

[assembly: Enterprise.Tests.WindowThread]

namespace Enterprise.Tests
{
    /// <summary>
    /// Mono's WindowsFormsSynchronizationContext posts to the thread that first made a control (in
    /// the program its one window thread). Before each window test, that is the test's thread, not a thread
    /// a module started for its own window and may have ended.
    /// </summary>
    [System.AttributeUsage(System.AttributeTargets.Assembly)]
    sealed class WindowThreadAttribute : BeforeAfterTestAttribute
    {
        private static readonly FieldInfo _control = typeof(WindowsFormsSynchronizationContext).GetField("invoke_control", BindingFlags.NonPublic | BindingFlags.Static);

        public override void Before(MethodInfo methodUnderTest)
        {
            // Only the window tests, which never run beside one another, and only under Mono.
            if (_control == null || !methodUnderTest.DeclaringType.GetCustomAttributesData().Any(a => a.AttributeType == typeof(CollectionAttribute)
                && ((string)a.ConstructorArguments[0].Value == "WinForms" || (string)a.ConstructorArguments[0].Value == "Equinox terminal")))
            {
                return;
            }
            System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(WindowsFormsSynchronizationContext).TypeHandle);
            Control control = (Control)_control.GetValue(null);
            if (control == null || control.InvokeRequired)
            {
                // Making a control installs the window context on this thread: the test's own stays.
                SynchronizationContext context = SynchronizationContext.Current;
                control = new Control();
                control.CreateControl();
                _control.SetValue(null, control);
                SynchronizationContext.SetSynchronizationContext(context);
            }
        }
    }
}
