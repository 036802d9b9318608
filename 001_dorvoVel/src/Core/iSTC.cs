/*
 * Holds a timecode as frames, seconds, minutes and hours, plus a completeness flag.
 */
namespace dorvoVel.Core
{
  internal class iSTC
    {
        internal int Frames { get; set; }
        internal int Seconds { get; set; }
        internal int Minutes { get; set; }
        internal int Hours { get; set; }
        internal bool isComplete { get; set; }
    }
}
