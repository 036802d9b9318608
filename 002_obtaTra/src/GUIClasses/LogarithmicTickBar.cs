/*
 * Renders a vertical slider scale whose tick marks sit at decibel positions instead of linear
 * ones. OnRender draws a rule at each end of the track. It then converts each value in Ticks from
 * dB to a 0–100 level with dB2Level and maps that level to a y coordinate inside the track, with
 * the maximum at the top. Right placement also labels the ends as 0 dB and infinity and prints
 * each tick's negative dB value; Left placement draws the marks unlabelled. DrawLine and DrawText
 * snap positions to whole pixels.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Globalization;
using System;
using System.Windows.Controls.Primitives;

namespace obtaTra.GUIClasses
{
    // Custom TickBar class that modifies the behaviour of the .NET TickBar control
    // to allow dB levels to be defined on the tick bar of a slider control
    public class LogarithmicTickBar : TickBar
    {
        protected override void OnRender(DrawingContext dc)
        {
            Size barSize = new Size(this.ActualWidth, this.ActualHeight);

            int tickCount = (int)((Maximum - Minimum) / TickFrequency) + 1;
            // Without a Fill brush nothing is drawn, not even the end rules.
            if (Fill == null) return;

            // For Left and Right placement this is false, so each DrawLine call below draws
            // horizontal strokes across the bar's width.
            bool isDirectionReversed = Placement == TickBarPlacement.Top || Placement == TickBarPlacement.Bottom;
            Pen flatTickPen = new Pen(Fill, 1.0);

            // Half of ReservedSpace is kept free at each end: the top rule sits at this offset and
            // the bottom rule the same distance above ActualHeight.
            double halfReservedSpace = ReservedSpace * 0.5;

            double wholeWidth;
            Point bPoint;
            Point elPoint;
            Point mPoint;

            string minStr = "  0";
            char elChar = '∞';

            if (Placement == TickBarPlacement.Right)
            {             
                wholeWidth = this.ActualWidth;
                DrawLine(dc, !isDirectionReversed, new Pen(Fill, 1), bPoint = new Point(0.0, halfReservedSpace), wholeWidth);
                DrawText(dc, minStr + " dB",  true, bPoint);
                DrawLine(dc, !isDirectionReversed, new Pen(Fill, 1), elPoint = new Point(0.0, ActualHeight - halfReservedSpace), wholeWidth);
                // The infinity sign marks the bottom end, level 0; the x of -15 cancels DrawText's
                // +15 shift, so the sign starts at the left edge.
                DrawText(dc, elChar.ToString(),  true, mPoint = new Point(-15.0, ActualHeight - 10));
            }
            else
            {
                wholeWidth = this.ActualWidth;
                DrawLine(dc, !isDirectionReversed, new Pen(Fill, 1), bPoint = new Point(0.0, halfReservedSpace), wholeWidth);
                DrawLine(dc, !isDirectionReversed, new Pen(Fill, 1), elPoint = new Point(0.0, ActualHeight - halfReservedSpace), wholeWidth);
            }

            // Ticks span the full width but are at least 3 px long, so tickPos is 0 unless the bar
            // is narrower than 3 px, in which case ticks start left of the origin.
            double tickLenght = Math.Max(1.0 * wholeWidth, 3.0);
            double tickPos = wholeWidth - tickLenght;

            // For vertical placement coreLenght is the usable height and relMovement the pixels
            // per slider unit; for example, height 210, ReservedSpace 10 and range 0–100 give 200
            // and 2.
            double coreLenght = (isDirectionReversed ? this.ActualWidth : this.ActualHeight) - ReservedSpace;
            double relMovement = coreLenght / (Maximum - Minimum);
            double tickDelta = coreLenght / ((int)((Maximum - Minimum) / TickFrequency));

            if (Placement == TickBarPlacement.Right)
            {
                foreach (double tickLevel in Ticks)
                {
                    // Ticks holds positive magnitudes, so a tick of 6 is labelled "-6 dB" and a
                    // tick of 0 gives "-0 dB".
                    minStr = "-" + tickLevel.ToString("0", CultureInfo.InvariantCulture);
                    // With the numbers above, tick 6 gives dB2Level(-6) = 50, so y = 5 + (100 - 50
                    // - 0) * 2 = 105, half way down; the level is subtracted from Maximum
                    // directly, so slider values share dB2Level's 0–100 scale.
                    double tickRelPos = halfReservedSpace + (Maximum - dB2Level(-tickLevel) - Minimum) * relMovement;
                    DrawLine(dc, true, flatTickPen, new Point(tickPos, tickRelPos), tickLenght);

                    DrawText(dc, minStr + " dB", true, new Point(tickPos, tickRelPos));
                }
            }
            else if (Placement == TickBarPlacement.Left)
            {
                foreach (double tickLevel in Ticks)
                {
                    // Uses the same vertical mapping as the Right branch, drawn from x 0 with no
                    // label.
                    var tickRelPos = halfReservedSpace + (Maximum - dB2Level(-tickLevel) - Minimum) * relMovement;
                    DrawLine(dc, true, flatTickPen, new Point(0, tickRelPos), tickLenght);
                }
            }
        }

        /// <summary>
        /// Converts a level to dB relative to Maximum, clamped to -60..0; for example, Maximum/10
        /// gives -20, and 0 gives negative infinity from Log10, which clamps to -60.
        /// </summary>
        private double Level2dB(double value)
        {
            double dB = 20 * Math.Log10(value / Maximum);
            if (dB < -60)
                dB = -60;

            if (dB > 0)
                dB = 0;

            return dB;
        }

        /// <summary>
        /// Converts dB to a rounded percentage of full scale: 0 gives 100, -6 gives 50, -20 gives
        /// 10, and -60 gives 0.1, which rounds to 0.
        /// </summary>
        public int dB2Level(double value)
        {
            return (int)Math.Round((double)(Math.Pow(10, value / 20.0) * 100), 0);
        }

        /// <summary>
        /// Fills a closed three-point shape with Fill and no outline; freezing makes the geometry
        /// read-only before it is handed to the drawing context.
        /// </summary>
        private void DrawTriangle(DrawingContext drawingContext, Point point1, Point point2, Point point3)
        {
            StreamGeometry markerDefinition = new StreamGeometry();

            using (StreamGeometryContext markerDefinitionContext = markerDefinition.Open())
            {
                markerDefinitionContext.BeginFigure(point1, true /* is filled */, true /* is closed */);
                markerDefinitionContext.LineTo(point2, false, false);
                markerDefinitionContext.LineTo(point3, false, false);
            }

            markerDefinition.Freeze();

            drawingContext.DrawGeometry(Fill, null, markerDefinition);
        }
        private static void DrawLine(DrawingContext drawingContext, bool horizontal, Pen pen, Point location, double lenght)
        {
            // Flooring and then adding half the pen thickness centres a 1 px stroke on a pixel
            // row; for example, y 105.7 becomes 105.5, so the line is not blurred across two rows.
            double x = Math.Floor(location.X);
            double y = Math.Floor(location.Y);
            double pos = pen.Thickness / 2.0;

            if (horizontal)
            {
                drawingContext.DrawLine(pen, new Point(x, y + pos), new Point(x + lenght, y + pos));
            }
            else
            {
                drawingContext.DrawLine(pen, new Point(x + pos, y), new Point(x + pos, y + lenght));
            }
        }
        private static void DrawText(DrawingContext drawingContext, string text, bool horizontal, Point location)
        {
            double x = Math.Floor(location.X);
            double y = Math.Floor(location.Y);

            // Labels always use Verdana at size 12 in white, whatever Fill is.
            FormattedText ft = new FormattedText(text,
                                            CultureInfo.InvariantCulture,
                                            System.Windows.FlowDirection.LeftToRight,
                                            new Typeface("Verdana"),
                                            12,
                                            Brushes.White);

            // Half the text height lifts the label so its middle, one pixel higher, lines up with
            // the tick's y; labels start 15 px right of x.
            double centerPos = ft.Height / 2.0;

            if (horizontal)
            {
                drawingContext.DrawText(ft, new Point(x + 15, y - centerPos - 1)); 
            }
            else
            {
                drawingContext.DrawText(ft, new Point(x + 15 + centerPos - 1, y));
            }
        }


    }
}
