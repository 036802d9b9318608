using System;
using System.Threading;
using System.Windows.Forms;

namespace Tests
{
    /// <summary>The one Windows Forms UI thread of the test run: Mono's Windows Forms serves one UI
    /// thread per process reliably, so every test creates and touches its forms through Invoke here.
    /// Waits for it are bounded, so a UI thread that cannot start or stays busy fails the test.</summary>
    public static class UiThread
    {
        private const int TimeoutMs = 60000;

        private static readonly Lazy<Control> marshal = new Lazy<Control>(() =>
        {
            Control control = null;
            Exception failed = null;
            ManualResetEvent ready = new ManualResetEvent(false);
            Thread thread = new Thread(() =>
            {
                try
                {
                    control = new Control();
                    control.CreateControl();
                    IntPtr handle = control.Handle;
                }
                catch (Exception e) { failed = e; }
                ready.Set();
                if (failed == null)
                    Application.Run();
            }) { IsBackground = true };
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
            if (!ready.WaitOne(TimeoutMs) || failed != null)
                throw new InvalidOperationException("the UI thread did not start", failed);
            return control;
        });

        public static T Invoke<T>(Func<T> func)
        {
            IAsyncResult result = marshal.Value.BeginInvoke(func);
            if (!result.AsyncWaitHandle.WaitOne(TimeoutMs))
                throw new TimeoutException("the UI thread did not run the call");
            return (T)marshal.Value.EndInvoke(result);
        }

        public static void Invoke(Action action)
        {
            Invoke<object>(() => { action(); return null; });
        }
    }
}
