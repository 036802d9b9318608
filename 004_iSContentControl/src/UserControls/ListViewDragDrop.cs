using System.Windows.Controls;

namespace iSContentControl.UserControls
{
	/// <summary>
	/// A ListView that accepts drops; ListViewDragDropManager does the dragging for it.
	/// </summary>
	public class ListViewDragDrop : ListView
	{
		public ListViewDragDrop()
		{
			this.AllowDrop = true;
		}
	}
}
