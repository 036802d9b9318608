/*
 * Turns integer metadata tokens into runtime type and field handles, resolved against the first
 * module of this assembly.
 */
using System;
using System.Runtime.CompilerServices;

namespace dorvoVel.Runtime
{
    class TokenResolver
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static RuntimeTypeHandle GetTypeHandle(int token) { return ModuleHandle.GetRuntimeTypeHandleFromMetadataToken(token); }
        /// <summary>
        /// Captured once when the type initializes, so tokens given to both getters must belong to
        /// this module.
        /// </summary>
        internal static ModuleHandle ModuleHandle = typeof(TokenResolver).Assembly.GetModules()[0].ModuleHandle;
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static RuntimeFieldHandle GetFieldHandle(int token) { return ModuleHandle.GetRuntimeFieldHandleFromMetadataToken(token); }
    }
}
