using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;

namespace iSContentControl.UserControls
{
	/// <summary>
	/// Raised by ListViewDragDropManager when items are dropped on its ListView.
	/// </summary>
	public class ProcessDropEventArgs<T> : EventArgs where T : class
	{
		public ProcessDropEventArgs(ObservableCollection<T> itemsSource, List<T> dataItems, int oldIndex, int newIndex)
		{
			this.ItemsSource = itemsSource;
			this.DataItems = dataItems;
			this.OldIndex = oldIndex;
			this.NewIndex = newIndex;
			this.Effects = DragDropEffects.None;
		}

		/// <summary>The collection the target ListView shows.</summary>
		public ObservableCollection<T> ItemsSource { get; private set; }
		/// <summary>The dropped items.</summary>
		public List<T> DataItems { get; private set; }
		/// <summary>Index of the first dropped item in ItemsSource, -1 when it came from elsewhere.</summary>
		public int OldIndex { get; private set; }
		/// <summary>Index the items are dropped at.</summary>
		public int NewIndex { get; private set; }
		/// <summary>Set by the handler to tell the drag source what was done.</summary>
		public DragDropEffects Effects { get; set; }
	}
}
