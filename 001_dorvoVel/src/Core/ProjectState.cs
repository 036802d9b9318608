/*
 * Three project states; a default-initialized value is Closed.
 */
namespace dorvoVel.Core
{
    internal enum ProjectState { Closed, Loaded, Modified }
}
