/*
 * Samples CPU load through Windows performance counters, for the total and for each logical
 * processor. Init must run first: it creates the counters and takes the first NextValue reading,
 * which the counters need before later calls return a rate. Update refreshes CPU_t and the CPU
 * array from the same counters, and Destroy disposes them. Init and Update switch the thread
 * culture to en-GB while the counters are used and restore the previous culture in finally, even
 * after an exception. Exceptions are swallowed, so values that were not read keep their previous
 * contents.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.Threading;
using System.Runtime.CompilerServices;

namespace dorvoVel.Core
{
    internal static class SysInfo
    {
        private static Process curr_Proc;
        private static double _cpuTotal;
        internal static double CPU_t
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return _cpuTotal; }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set { _cpuTotal = value; }
        }
        private static CultureInfo enGBCulture;
        private static PerformanceCounter pfcCPU_t;
        private static PerformanceCounter[] pfcCPU;
        private static double[] _cpuPerCore;
        internal static double[] CPU
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return _cpuPerCore; }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set { _cpuPerCore = value; }
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        static SysInfo()
        {
            // Begin of static constructor method body.
            curr_Proc = Process.GetCurrentProcess();
            enGBCulture = new CultureInfo("en-GB");
            // End of static constructor method body.
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void Init()
        {
            // Begin of method body.
            pfcCPU = new PerformanceCounter[Environment.ProcessorCount];
            // Both arrays have one entry per logical processor, and counter instance i matches
            // index i.
            CPU = new double[Environment.ProcessorCount];
            CultureInfo culture = Thread.CurrentThread.CurrentCulture;
            Thread.CurrentThread.CurrentCulture = enGBCulture;
            try
            {
                // The "_total" instance covers all processors together and feeds CPU_t.
                pfcCPU_t = new PerformanceCounter("Processor", "% Processor Time", "_total");
                CPU_t = pfcCPU_t.NextValue();
                for (int i = 0; i < pfcCPU.Length; i++)
                {
                    pfcCPU[i] = new PerformanceCounter("Processor", "% Processor Time", i.ToString());
                    CPU[i] = pfcCPU[i].NextValue();
                }
            }
            catch (Exception)
            {
            }
            finally
            {
                Thread.CurrentThread.CurrentCulture = culture;
            }
            // End of method body.
        }
        #region Methods
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void Destroy()
        {
            // Begin of method body.
            try
            {
                // If Init failed partway, later entries may be null; the exception this raises
                // ends the loop and is swallowed.
                pfcCPU_t.Dispose();
                for (int i = 0; i < pfcCPU.Length; i++)
                    pfcCPU[i].Dispose();
            }
            catch (Exception)
            {
            }
            // End of method body.
        }
        #endregion
        #region Methods
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void Update()
        {
            // Begin of method body.
            CultureInfo culture = Thread.CurrentThread.CurrentCulture;
            Thread.CurrentThread.CurrentCulture = enGBCulture;
            try
            {
                // If one counter throws, the entries after it are not updated in this pass.
                CPU_t = pfcCPU_t.NextValue();
                for (int i = 0; i < pfcCPU.Length; i++)
                    CPU[i] = pfcCPU[i].NextValue();
            }
            catch
            {
            }
            finally
            {
                Thread.CurrentThread.CurrentCulture = culture;
            }
            // End of method body.
        }
        #endregion
    }
}
