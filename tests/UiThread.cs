using System;
using System.Threading;
using System.Windows.Forms;

namespace Tests
{
    /// <summary>The one Windows Forms UI thread of the test run: Mono's Windows Forms serves one UI
    /// thread per process reliably, so every test creates and touches its forms through Invoke here.</summary>
    public static class UiThread
    {
        private static readonly Lazy<Control> marshal = new Lazy<Control>(() =>
        {
            Control control = null;
            ManualResetEvent ready = new ManualResetEvent(false);
            Thread thread = new Thread(() =>
            {
                control = new Control();
                control.CreateControl();
                IntPtr handle = control.Handle;
                ready.Set();
                Application.Run();
            }) { IsBackground = true };
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
            ready.WaitOne();
            return control;
        });

        public static T Invoke<T>(Func<T> func)
        {
            return (T)marshal.Value.Invoke(func);
        }

        public static void Invoke(Action action)
        {
            marshal.Value.Invoke(action);
        }
    }
}
