/*
 * Holds one VST plugin setup record: a sound card name, input and output counts and a full path,
 * copied unchanged from the constructor arguments into internal fields.
 */
using System.Runtime.CompilerServices;

namespace dorvoVel.Core
{
    class InitVSTPlugins
    {
        internal string plugin;        // soundcardname
        internal int inputs;
        internal int outputs;
        internal string fullpath;

        [System.Runtime.CompilerServices.MethodImpl(MethodImplOptions.NoInlining)]
        internal InitVSTPlugins(string SoundCard, int Inputs, int Outputs, string FullPath)
        {
            plugin = SoundCard;
            inputs = Inputs;
            outputs = Outputs;
            fullpath = FullPath;
        }
    }
}
