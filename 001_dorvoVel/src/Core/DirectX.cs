using System.Collections.Generic;

namespace dorvoVel.Core
{
    /// <summary>
    /// Sound cards known to the process. Every ASIO card registers itself here when it is
    /// constructed.
    /// </summary>
    internal static class DirectX
    {
        internal static readonly List<Sounddevices.ASIOSoundcard> AsioCards = new List<Sounddevices.ASIOSoundcard>();
    }
}
