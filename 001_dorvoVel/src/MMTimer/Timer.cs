using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Threading;

namespace dorvoVel.MMTimer
{
    /// <summary>
    /// Multimedia timer: raises Tick every Period milliseconds (or once in OneShot mode) with the
    /// given Resolution, through the Windows multimedia timer (winmm). Where winmm is not present
    /// the same ticks come from a timing thread.
    /// </summary>
    internal sealed class Timer : IDisposable
    {
        private delegate void TimeProc(int id, int msg, int user, int param1, int param2);

        [DllImport("winmm.dll")]
        private static extern int timeGetDevCaps(ref TimerCaps caps, int sizeOfTimerCaps);
        [DllImport("winmm.dll")]
        private static extern int timeSetEvent(int delay, int resolution, TimeProc proc, int user, int mode);
        [DllImport("winmm.dll")]
        private static extern int timeKillEvent(int id);

        private static readonly TimerCaps caps;
        private static readonly bool hasWinmm;

        private int period;
        private int resolution;
        private TimerMode mode;
        private int timerID;
        private TimeProc timeProc;
        private volatile Thread thread;
        private volatile bool running;
        private bool disposed;

        internal event EventHandler Tick;

        static Timer()
        {
            try
            {
                timeGetDevCaps(ref caps, Marshal.SizeOf(typeof(TimerCaps)));
                hasWinmm = true;
            }
            catch (DllNotFoundException) { }
            catch (EntryPointNotFoundException) { }
            if (!hasWinmm)
            {
                caps.periodMin = 1;
                caps.periodMax = int.MaxValue;
            }
        }

        internal Timer()
        {
            mode = TimerMode.Periodic;
            period = caps.periodMin;
            resolution = 1;
            timeProc = new TimeProc(TimerPeriodicEventCallback);
        }

        internal int Period
        {
            get { return period; }
            set
            {
                if (value < caps.periodMin || value > caps.periodMax) throw new ArgumentOutOfRangeException("Period", value, "Multimedia Timer period out of range.");
                period = value;
                if (IsRunning) { Stop(); Start(); }
            }
        }

        internal int Resolution
        {
            get { return resolution; }
            set
            {
                if (value < 0) throw new ArgumentOutOfRangeException("Resolution", value, "Multimedia timer resolution out of range.");
                resolution = value;
                if (IsRunning) { Stop(); Start(); }
            }
        }

        internal TimerMode Mode
        {
            get { return mode; }
            set
            {
                mode = value;
                if (IsRunning) { Stop(); Start(); }
            }
        }

        internal bool IsRunning { get { return running; } }

        [MethodImpl(MethodImplOptions.Synchronized)]
        internal void Start()
        {
            if (disposed) throw new ObjectDisposedException("Timer");
            if (running) return;
            running = true;
            if (hasWinmm)
            {
                timerID = timeSetEvent(period, resolution, timeProc, 0, (int)mode);
                if (timerID == 0)
                {
                    running = false;
                    throw new Win32Exception("Unable to start multimedia Timer.");
                }
                return;
            }
            thread = new Thread(RunThread) { IsBackground = true, Name = "MMTimer", Priority = ThreadPriority.Highest };
            thread.Start();
        }

        /// <summary>
        /// Returns at once, as the multimedia timer does: a tick in progress is not waited for,
        /// its thread ends after it as it is no longer the timer's thread.
        /// </summary>
        [MethodImpl(MethodImplOptions.Synchronized)]
        internal void Stop()
        {
            if (!running) return;
            running = false;
            if (hasWinmm)
            {
                timeKillEvent(timerID);
                timerID = 0;
            }
            thread = null;
        }

        private void TimerPeriodicEventCallback(int id, int msg, int user, int param1, int param2)
        {
            if (mode == TimerMode.OneShot) running = false;
            OnTick();
        }

        /// <summary>
        /// Ticks at period intervals counted from the start, so a late tick does not shift the
        /// following ones.
        /// </summary>
        private void RunThread()
        {
            var clock = Stopwatch.StartNew();
            long next = period;
            while (running && thread == Thread.CurrentThread)
            {
                long wait = next - clock.ElapsedMilliseconds;
                if (wait > 1) Thread.Sleep((int)wait - 1);
                else if (wait > 0) Thread.SpinWait(1000);
                else
                {
                    OnTick();
                    if (mode == TimerMode.OneShot) { running = false; break; }
                    next += period;
                    if (next < clock.ElapsedMilliseconds) next = clock.ElapsedMilliseconds + period;
                }
            }
        }

        private void OnTick()
        {
            EventHandler handler = Tick;
            if (handler != null) handler(this, EventArgs.Empty);
        }

        public void Dispose()
        {
            if (disposed) return;
            Stop();
            disposed = true;
        }
    }
}
