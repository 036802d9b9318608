/*
 * Adds four square handles to an element placed on a Canvas and resizes the element about its
 * centre as they are dragged. Each DragDelta goes to HandleResize, which computes the new size
 * from Width or Height, refuses sizes under four handle widths, shifts Left and Top by half the
 * change and writes the result into Width. A right or bottom drag that pushes the element against
 * the parent's far edge sets bDragStop, which blocks every further resize until that drag
 * completes. ArrangeOverride places each handle across its edge and hides it when the element sits
 * within a few pixels of the matching parent edge.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;

namespace obtaTra.Dialogs.DynamicPanningUI
{
    public class ResizingAdorner : Adorner
    {
        // Resizing adorner uses Thumbs for visual elements.  
        // The Thumbs have built-in mouse input handling.
        Thumb TopThumb, BottomThumb, LeftThumb, RightThumb;
        const double ThumbSize = 8;
        /// <summary>
        /// Set when a right or bottom handle reaches the parent's far edge; only the DragCompleted
        /// of those two handles clears it.
        /// </summary>
        bool bDragStop;

        // To store and manage the adorner's visual children.
        VisualCollection visualChildren;

        // Initialize the ResizingAdorner.
        public ResizingAdorner(UIElement adornedElement)
            : base(adornedElement)
        {
            // Must exist before the thumbs are built, because BuildAdornerThumb adds each thumb to
            // it; the add order makes child indices 0 to 3 Top, Bottom, Left, Right.
            visualChildren = new VisualCollection(this);

            // Call a helper method to initialize the Thumbs
            // with a customized cursors.
            BuildAdornerThumb(ref TopThumb, Cursors.SizeNS);
            BuildAdornerThumb(ref BottomThumb, Cursors.SizeNS);
            BuildAdornerThumb(ref LeftThumb, Cursors.SizeWE);
            BuildAdornerThumb(ref RightThumb, Cursors.SizeWE);

            TopThumb.DragDelta += new DragDeltaEventHandler(HandleResize);
            BottomThumb.DragDelta += new DragDeltaEventHandler(HandleResize);
            // Only the bottom and right handles can set bDragStop, so only their completion needs
            // to clear it.
            BottomThumb.DragCompleted += new DragCompletedEventHandler(BottomRightThumb_DragCompleted);
            LeftThumb.DragDelta += new DragDeltaEventHandler(HandleResize);
            RightThumb.DragDelta += new DragDeltaEventHandler(HandleResize);
            RightThumb.DragCompleted += new DragCompletedEventHandler(BottomRightThumb_DragCompleted);
            bDragStop = false;
        }

        void BottomRightThumb_DragCompleted(object sender, DragCompletedEventArgs e)
        {
            bDragStop = false;
        }

        void HandleResize(object sender, DragDeltaEventArgs args)
        {
            if (bDragStop) return;

            // Check to make sure the Adorned element
            // is an instance of FrameworkElement and, if not, gets out.

            FrameworkElement element = this.AdornedElement as FrameworkElement;
            Thumb aThumb = sender as Thumb;

            // With an 8-pixel handle the stop margin is 4 pixels: in a 400-wide canvas, an element
            // at Left 300 with Width 96 reaches 396, so a further rightward drag is stopped.
            if (aThumb == RightThumb || aThumb == BottomThumb)
            {
                Canvas parent = element.Parent as Canvas;

                if (parent != null)
                {
                    if ((aThumb == RightThumb && args.HorizontalChange > 0.0
                        && Canvas.GetLeft(element) + element.Width >= parent.ActualWidth - aThumb.Width / 2) ||
                        (aThumb == BottomThumb && args.VerticalChange > 0.0
                        && Canvas.GetTop(element) + element.Height >= parent.ActualHeight - aThumb.Height / 2)
                        )
                    {
                        bDragStop = true;
                        return;
                    }
                }
            }

            if (element == null || aThumb == null)
                return;

            // Make sure the element has an explicit width.
            EnforceSize(element);

            // In other words, make resizable panel have a minimum size.
            double dChange;
            double oldSize;
            // The left and top handles invert the sign because dragging them outward gives a
            // negative change; for example, Width 100 with a right drag of +10 gives 110, which
            // passes the minimum of 32 for an 8-pixel handle.
            if (aThumb == LeftThumb || aThumb == RightThumb)
            {
                dChange = element.Width + ((aThumb == LeftThumb) ? -1 : 1) * args.HorizontalChange;
                if (dChange < 4 * aThumb.DesiredSize.Width) return;
                oldSize = element.Width;
            }
            else
            {
                dChange = element.Height + ((aThumb == TopThumb) ? -1 : 1) * args.VerticalChange;
                if (dChange < 4 * aThumb.DesiredSize.Height) return;
                oldSize = element.Height;
            }
            // Moving the origin back by half the growth keeps the centre fixed: for growth of 10,
            // Left and Top each drop by 5. Every handle, top and bottom included, writes the new
            // size into Width, and both axes are shifted.
            Canvas.SetLeft(element, Canvas.GetLeft(element) - (dChange-oldSize) * 0.5);
            Canvas.SetTop(element, Canvas.GetTop(element) - (dChange-oldSize) * 0.5);
            element.Width = dChange;
        }


        // Arrange the Adorners.
        protected override Size ArrangeOverride(Size finalSize)
        {
            // With adornerFringe 1, each handle spans from 3 pixels outside its edge to 5 pixels
            // inside; the minus 4 centres the 8-pixel handle along the edge.
            double desiredWidth = AdornedElement.DesiredSize.Width;
            double desiredHeight = AdornedElement.DesiredSize.Height;
            double adornerFringe = 1;
            double adornerWidth = -4 + adornerFringe;
            double adornerHeight = -4 + adornerFringe;

            // The top handle shows only when the element's Top is at least 3; closer to the canvas
            // edge it is made transparent and is not arranged in this pass.
            if (Canvas.GetTop(AdornedElement) >= -adornerHeight)
            {
                TopThumb.Opacity = 1;
                TopThumb.Arrange(new Rect(desiredWidth / 2 - 4, adornerHeight, 8, 8));
            }
            else
            {
                TopThumb.Opacity = 0;
            }

            adornerHeight = desiredHeight - 4 - adornerFringe;
            // Requires the adorned element's parent to be a FrameworkElement; the bottom handle
            // shows only while the element's bottom stays at least 3 pixels inside the parent's
            // height.
            double adornerParentHeight = ((((AdornedElement as FrameworkElement).Parent) as FrameworkElement).ActualHeight -4 + adornerFringe);
            if (Canvas.GetTop(AdornedElement) + desiredHeight <= adornerParentHeight)
            {
                BottomThumb.Opacity = 1;
                BottomThumb.Arrange(new Rect(desiredWidth / 2 - 4, adornerHeight, 8, 8));
            }
            else
	        {
                BottomThumb.Opacity = 0;
	        }

            adornerWidth = -4 + adornerFringe;
            if (Canvas.GetLeft(AdornedElement) >= -adornerWidth)
            {
                LeftThumb.Opacity = 1;
                LeftThumb.Arrange(new Rect(adornerWidth, desiredHeight / 2 - 4, 8, 8));
            }
            else
	        {
                LeftThumb.Opacity = 0;
	        }

            adornerWidth = desiredWidth - 4- adornerFringe;
            double adornerParentWidth = ((((AdornedElement as FrameworkElement).Parent) as FrameworkElement).ActualWidth -4 + adornerFringe);
            if (Canvas.GetLeft(AdornedElement) + desiredWidth <= adornerParentWidth)
            {
                RightThumb.Opacity = 1;                
                RightThumb.Arrange(new Rect(adornerWidth, desiredHeight / 2 - 4, 8, 8));
            }
            else
	        {
                RightThumb.Opacity = 0;
	        }

            // Return the final size.
            return finalSize;
        }

        // Helper method instantiates a thumb control and assigns a custom cursor.
        // This method is called by the constructor for each thumb.

        private void BuildAdornerThumb(ref Thumb aThumb, Cursor customizedCursor)
        {
            // The ref parameter lets the method assign the caller's field; a thumb that is already
            // built is left as it is.
            if (aThumb != null) return;

            // aThumb is not instantiated yet!!!!
            aThumb = new Thumb();
            aThumb.Cursor = customizedCursor;
            aThumb.Opacity = 1;
            aThumb.Width = 8;
            aThumb.Height = 8;
            aThumb.Background = new SolidColorBrush(Colors.Black);

            // creating a template from scratch.
            ControlTemplate template = new ControlTemplate(typeof(Thumb));
            FrameworkElementFactory borderFactory = new FrameworkElementFactory(typeof(Border));
            borderFactory.SetValue(Border.BackgroundProperty, Brushes.Black);
            borderFactory.SetValue(Border.BorderBrushProperty, Brushes.Black);
            borderFactory.SetValue(Border.BorderThicknessProperty, new Thickness(0));
            borderFactory.SetValue(Border.CornerRadiusProperty, new CornerRadius(0));
            borderFactory.SetValue(Border.OpacityProperty, 1.0);
            borderFactory.SetValue(Border.MarginProperty, new Thickness(0));
            borderFactory.SetValue(Border.WidthProperty, ResizingAdorner.ThumbSize);
            borderFactory.SetValue(Border.HeightProperty, ResizingAdorner.ThumbSize);
            template.VisualTree = borderFactory;
            aThumb.Template = template;

            // Add the Thumb to the list of children.
            visualChildren.Add(aThumb);
        }

        // Helper method to set the Width to the desired width if it is NaN
        private void EnforceSize(FrameworkElement adornedElement)
        {
            // Equals is used because NaN == NaN is false while Double.Equals treats two NaNs as
            // equal; an auto-sized element gets its measured width so the arithmetic in
            // HandleResize has a number to work with.
            if (adornedElement.Width.Equals(Double.NaN))
                adornedElement.Width = adornedElement.DesiredSize.Width;
        }

        // Override the VisualChildrenCount and GetVisualChild properties to interface with 
        // the adorner's visual collection.
        protected override int VisualChildrenCount { get { return visualChildren.Count; } }
        /// <summary>
        /// Together with VisualChildrenCount this exposes the thumbs to layout and rendering;
        /// without it they would not appear.
        /// </summary>
        protected override Visual GetVisualChild(int index) { return visualChildren[index]; }
    }    
}
