/*
 * Picks whether a timer fires once or repeatedly; the default is OneShot.
 */
namespace dorvoVel.MMTimer
{
    internal enum TimerMode { OneShot, Periodic };
}
