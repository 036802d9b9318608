/*
 * Looks up help text for commands, events and errors in three embedded resource tables. Each table
 * has its own ResourceManager, created once in the static constructor against the executing
 * assembly. Every lookup falls back to "No help available: " followed by the key, so callers
 * always get a string.
 */
using System.Text;
using System.Reflection;
using System.Resources;
using System.Runtime.CompilerServices;

namespace dorvoVel.Core
{
    internal static class ResManager
    {
        private static System.Resources.ResourceManager RM;
        private static System.Resources.ResourceManager RMe;
        private static System.Resources.ResourceManager RMerr;

        [MethodImpl(MethodImplOptions.NoInlining)]
        static ResManager()
        {
            // Each base name selects one resource table in this assembly; a name that matches no
            // table only fails later, inside GetString, and is caught there.
            RM = new ResourceManager("dorvoVel.Resources.ComHelpRes", Assembly.GetExecutingAssembly());
            RMe = new ResourceManager("dorvoVel.Resources.EvtHelpRes", Assembly.GetExecutingAssembly());
            RMerr = new ResourceManager("dorvoVel.Resources.ErrorHelpRes", Assembly.GetExecutingAssembly());
        }
        // Begin of methods to gather all assembly functions.
        #region Methods
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static string GetCmdHelp(string command)
        {
            try
            {
                // GetString returns null for an unknown key and throws when the table cannot be
                // found; both cases give the same fallback text.
                return RM.GetString(command) ?? ("No help available: " + command);
            }
            catch
            {
                return "No help available: " + command;
            }
        }
        #endregion
        #region Methods
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static string GetEvtHelp(string evt)
        {
            try
            {
                return RMe.GetString(evt) ?? ("No help available: " + evt);
            }
            catch
            {
                return "No help available: " + evt;
            }
        }
        #endregion
        #region Methods
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static string GetErrorHelp(string error)
        {
            try
            {
                return RMerr.GetString(error) ?? ("No help available: " + error);
            }
            catch
            {
                return "No help available: " + error;
            }
        }
        #endregion
        // End of methods to gather all assembly functions.
    }
}
