/*
 * Marks a pin as input or output; the default value is In.
 */
namespace dorvoVel.Core
{
    internal enum PinTyp { In, Out }
}
