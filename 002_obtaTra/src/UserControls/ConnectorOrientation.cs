/*
 * Declares five orientation values: None and the four sides Left, Top, Right and Bottom.
 */
namespace obtaTra.UserControls
{
    public enum ConnectorOrientation { None, Left, Top, Right, Bottom }

}
