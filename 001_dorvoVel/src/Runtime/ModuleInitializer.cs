/*
 * Holds an empty static method that NoInlining keeps as a real call.
 */
using System.Runtime.CompilerServices;

namespace dorvoVel.Runtime
{
    class ModuleInitializer
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void Initialize() { }
    }
}
