using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace iSContentControl.UserControls
{
	/// <summary>
	/// Drags the selected items of a ListView as a List&lt;T&gt; and raises ProcessDrop when such a list
	/// is dropped on it, from the same ListView (reorder) or from another one.
	/// </summary>
	public class ListViewDragDropManager<T> where T : class
	{
		ListView listView;
		Point dragStart;
		bool canStartDrag;
		List<T> draggedItems;

		public event EventHandler<ProcessDropEventArgs<T>> ProcessDrop;

		public ListViewDragDropManager(ListView listView)
		{
			this.listView = listView;
			this.listView.AllowDrop = true;
			this.listView.PreviewMouseLeftButtonDown += this.listView_PreviewMouseLeftButtonDown;
			this.listView.PreviewMouseMove += this.listView_PreviewMouseMove;
			this.listView.DragOver += this.listView_DragOver;
			this.listView.Drop += this.listView_Drop;
		}

		/// <summary>True while an item drag started on this ListView is running.</summary>
		public bool IsDragInProgress { get; private set; }

		void listView_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			// Only a press on an item may start a drag, not one on a scroll bar or header.
			this.dragStart = e.GetPosition(this.listView);
			this.canStartDrag = this.GetItemContainer(e.OriginalSource as DependencyObject) != null;
		}

		void listView_PreviewMouseMove(object sender, MouseEventArgs e)
		{
			if (!this.canStartDrag || this.IsDragInProgress || e.LeftButton != MouseButtonState.Pressed)
				return;
			Vector moved = e.GetPosition(this.listView) - this.dragStart;
			if (Math.Abs(moved.X) < SystemParameters.MinimumHorizontalDragDistance && Math.Abs(moved.Y) < SystemParameters.MinimumVerticalDragDistance)
				return;
			var items = this.listView.SelectedItems.OfType<T>().ToList();
			if (items.Count == 0)
				return;
			this.canStartDrag = false;
			this.draggedItems = items;
			this.IsDragInProgress = true;
			try
			{
				DragDrop.DoDragDrop(this.listView, new DataObject(typeof(List<T>), items), DragDropEffects.Move | DragDropEffects.Copy);
			}
			finally
			{
				this.IsDragInProgress = false;
				this.draggedItems = null;
			}
		}

		void listView_DragOver(object sender, DragEventArgs e)
		{
			if (e.Data.GetDataPresent(typeof(List<T>)))
			{
				e.Effects = DragDropEffects.Move;
				e.Handled = true;
			}
		}

		void listView_Drop(object sender, DragEventArgs e)
		{
			var items = e.Data.GetData(typeof(List<T>)) as List<T>;
			if (items == null || items.Count == 0)
				return;
			var itemsSource = this.listView.ItemsSource as ObservableCollection<T>;
			if (itemsSource == null)
				return;

			// A drag from this ListView moves its items; then an index past the end means the last
			// place, otherwise the place after the last item.
			int oldIndex = this.draggedItems == items ? itemsSource.IndexOf(items[0]) : -1;
			int newIndex = this.GetIndexUnderMouse(e);
			if (newIndex < 0)
				newIndex = oldIndex > -1 ? itemsSource.Count - 1 : itemsSource.Count;

			var args = new ProcessDropEventArgs<T>(itemsSource, items, oldIndex, newIndex);
			var handler = this.ProcessDrop;
			if (handler != null)
				handler(this, args);
			e.Effects = args.Effects;
			e.Handled = true;
		}

		int GetIndexUnderMouse(DragEventArgs e)
		{
			var element = this.listView.InputHitTest(e.GetPosition(this.listView)) as DependencyObject;
			var container = this.GetItemContainer(element);
			return container == null ? -1 : this.listView.ItemContainerGenerator.IndexFromContainer(container);
		}

		ListViewItem GetItemContainer(DependencyObject element)
		{
			while (element != null && !(element is ListViewItem))
			{
				element = element is Visual ? VisualTreeHelper.GetParent(element) : LogicalTreeHelper.GetParent(element);
			}
			return element as ListViewItem;
		}
	}
}
