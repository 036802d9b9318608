/*
 * Handler signature taking string parameters and an origin flag, returning a bool.
 */
using System.Collections.Generic;

namespace dorvoVel.Core
{
    internal delegate bool MLCommandHandler(List<string> MLCommandParameters, bool FromMasterNotGUI);
}
