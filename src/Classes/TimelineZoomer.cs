/*
 * Draws a drag-selection marker on a canvas from three lines: two vertical edges and a horizontal
 * bar between them at half height. SetStart puts all three at the press point and resets the
 * range. SetEnd then moves the right edge and stretches the bar, while Start and End record the
 * widest extent reached. The constructor adds the lines to the canvas once; later calls only move
 * them.
 */
using System;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Shapes;
using System.Windows.Media;
using System.Windows;

namespace Rendario.Infra.LogViewer.Classes
{
    public class TimelineZoomer
    {
        /// <summary>
        /// Since SetStart, Start only decreases and End only increases, so they hold the leftmost
        /// and rightmost X passed, not the current drag position.
        /// </summary>
        public double Start { get; private set; }
        public double End { get; private set; }

        private Line lineLeft;
        private Line lineRight;
        private Line lineCenter;

        public Color Color
        {
            get { return color; }
            set
            {
                color = value;
                // One brush is shared by all three lines.
                Brush brush = new SolidColorBrush(color);
                lineLeft.Stroke = brush;
                lineRight.Stroke = brush;
                lineCenter.Stroke = brush;                
            }
        }

        private Color color = Colors.Black;

        public TimelineZoomer(Canvas canvas)
        {
            lineLeft = new Line();
            lineRight = new Line();
            lineCenter = new Line();
            canvas.Children.Add(lineLeft);
            canvas.Children.Add(lineRight);
            canvas.Children.Add(lineCenter);

            lineLeft.StrokeThickness = 2;
            lineRight.StrokeThickness = 2;
            lineCenter.StrokeThickness = 2;

            lineLeft.Stroke = Brushes.Black;
            lineRight.Stroke = Brushes.Black;
            lineCenter.Stroke = Brushes.Black;

        }

        /// <summary>
        /// set visible or not
        /// </summary>
        /// <param name="visible"></param>
        public void SetVisible(bool visible)
        {
            if (visible)
            {
                lineLeft.Visibility = Visibility.Visible;
                lineRight.Visibility = Visibility.Visible;
                lineCenter.Visibility = Visibility.Visible;
            }
            else
            {
                lineLeft.Visibility = Visibility.Hidden;
                lineRight.Visibility = Visibility.Hidden;
                lineCenter.Visibility = Visibility.Hidden;
            }
        }

        /// <summary>
        /// update start marker
        /// </summary>
        /// <param name="X"></param>
        /// <param name="sizeY"></param>
        /// <param name="offsetY"></param>
        public void SetStart(double X, double sizeY, double offsetY)
        {
            // Collapses the range to a single point and puts all three lines at X.
            Start = End = X;

            Canvas.SetLeft(lineLeft, X);
            Canvas.SetLeft(lineRight, X);
            Canvas.SetLeft(lineCenter, X);

            // Lines hang upward from -offsetY: the edges run sizeY upward and the bar sits
            // halfway; with offsetY 10 and sizeY 20 the edges span -10 to -30 and the bar is at
            // -20.
            Canvas.SetTop(lineLeft, -offsetY);
            Canvas.SetTop(lineRight, -offsetY);
            Canvas.SetTop(lineCenter, -(offsetY + sizeY / 2));

            lineLeft.Y2 = -sizeY;
            lineRight.Y2 = -sizeY;
            // The bar has zero length until SetEnd widens it.
            lineCenter.X2 = 0;
        }

        /// <summary>
        /// update end marker
        /// </summary>
        /// <param name="X"></param>
        /// <param name="sizeY"></param>
        /// <param name="offsetY"></param>
        public void SetEnd(double X, double sizeY, double offsetY)
        {
            // Negative X is clamped to the canvas left edge.
            if (X < 0) X = 0;

            // After SetStart at 50, SetEnd at 30 gives Start 30 and End 50.
            Start = Math.Min(Start, X);
            End = Math.Max(End, X);

            Canvas.SetTop(lineLeft, -offsetY);
            Canvas.SetTop(lineRight, -offsetY);
            Canvas.SetTop(lineCenter, -(offsetY + sizeY / 2));

            Canvas.SetLeft(lineRight, X);

            lineLeft.Y2 = -sizeY;
            lineRight.Y2 = -sizeY;

            // GetLeft is NaN until SetStart has placed the left edge, and then the bar keeps its
            // length; otherwise X2 is measured from the left edge and is negative when dragging
            // left, 30 minus 50 giving -20.
            if (!double.IsNaN(Canvas.GetLeft(lineLeft)))
            {
                lineCenter.X2 = (X - Canvas.GetLeft(lineLeft));
            }
        }
    }
}
