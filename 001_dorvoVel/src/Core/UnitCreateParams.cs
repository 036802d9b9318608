/*
 * Bundles the settings a unit is created from: names, device, channel counts, rates, buffer size
 * and plugins.
 */
using System.Collections.ObjectModel;

namespace dorvoVel.Core
{
    internal struct UnitCreateParams
    {
        internal string UnitName;
        internal string FreeParam;
        internal string Device;
        internal int    NumInChans;
        internal int    NumOutChans;
        internal int    SampleRate;
        internal int    FPS;
        /// <summary>
        /// As a struct this is copied on assignment, but every copy shares this same collection
        /// reference.
        /// </summary>
        internal ReadOnlyCollection<InitVSTPlugins> VSTPlugins;
        internal int    SampleBuffer;
    }
}
