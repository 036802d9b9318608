namespace obtaTra.GUIClasses.MetroLib
{
    // The Settings dialog imports this namespace; none of its members are used.
}
