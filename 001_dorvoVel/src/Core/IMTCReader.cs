/*
 * Contract for objects receiving frame numbers, through separate update and set calls.
 */
namespace dorvoVel.Core
{
    interface IMTCReader
    {
        void UpdateMTC(int Frame);
        void SetMTC(int Frame);
    }
}
