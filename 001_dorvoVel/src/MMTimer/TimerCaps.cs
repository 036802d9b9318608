/*
 * Pairs the smallest and largest allowed timer periods.
 */
namespace dorvoVel.MMTimer
{
    internal struct TimerCaps
    {
        public int periodMin;
        public int periodMax;
    }
}
