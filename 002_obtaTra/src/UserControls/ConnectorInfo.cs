/*
 * Value type that holds a connector's point, its side, and its parent item's canvas offset and
 * size, as filled by ConnectorPin.GetInfo.
 */
namespace obtaTra.UserControls
{
    using System.Windows;

    internal struct ConnectorInfo
    {
        public double UserItemLeft { get; set; }
        public double UserItemTop { get; set; }
        public Size UserItemSize { get; set; }
        public Point Position { get; set; }
        public ConnectorOrientation Orientation { get; set; }
    }
}
