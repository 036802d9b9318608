/*
 * Lists three sound card driver models; the default value is WDM.
 */
namespace dorvoVel.Core
{
    internal enum CardDriver { WDM, ASIO, WASAPI }
}
