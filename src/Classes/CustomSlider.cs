using System;
using System.Windows.Shapes;
using System.Windows;
using System.Windows.Input;
using Rendario.Infra.LogReader;
using Rendario.Infra.LogViewer.Controls.Timeline;
using System.Windows.Media;
using System.Windows.Controls;



namespace Rendario.Infra.LogViewer.Classes
{
    /// <summary>
    /// User defined slider with tooltip... like vertical scrollbar
    /// </summary>
    public class CustomSlider
    {
        private Line slider;
        private System.Windows.Shapes.Rectangle rectangle;
        private Canvas canvas;
        private MouseEventHandler mouseEnter;
        private MouseEventHandler mouseLeave;
        /// <summary>
        /// Index of the row the mouse was last reported over, or -1 before any move, so the first
        /// move always fires an enter.
        /// </summary>
        private int index = -1;

        /// <summary>
        /// Tooltip for the slider
        /// </summary>
        public ToolTip ToolTip { get; set; }
        /// <summary>
        /// Type of the slider
        /// </summary>
        public SliderEnum Type { get; set; }

        /// <summary>
        /// Create a custom slider
        /// </summary>
        /// <param name="slider">Underlying slider</param>
        /// <param name="type">Type of the slider</param>
        /// <param name="canvas">In which canvas is the slider inside</param>
        /// <param name="mouseEnter">method to handle mouse entering a slider</param>
        /// <param name="mouseLeave">method to handle mouse leaving a slider</param>
        public CustomSlider(Line slider, SliderEnum type, Canvas canvas, MouseEventHandler mouseEnter, MouseEventHandler mouseLeave)
        {
            this.Type = type;
            this.ToolTip = new ToolTip();
            this.ToolTip.Placement = System.Windows.Controls.Primitives.PlacementMode.Mouse;
            this.slider = slider;

            //only for Begin and End sliders not for Current
            if (type != SliderEnum.Current)
            {
                rectangle = new System.Windows.Shapes.Rectangle();
                rectangle.Opacity = 0.25;
                rectangle.Fill = Brushes.Gray;

                rectangle.MouseMove += new MouseEventHandler(rectangle_MouseMove);
                canvas.Children.Add(rectangle);

                this.canvas = canvas;
                this.mouseEnter = mouseEnter;
                this.mouseLeave = mouseLeave;
            }
        }

        private void rectangle_MouseMove(object sender, MouseEventArgs e)
        {
            StackPanel panel = canvas.Parent as StackPanel;
            // Row height is the scroll extent minus the last child's height, divided by the rows
            // between the first and last child. Example: extent 1000, last canvas 200, 10 children
            // gives 800 / 8 = 100 per row.
            double height = (((ScrollViewer)panel.Parent).ExtentHeight - ((Canvas)panel.Children[panel.Children.Count - 1]).Height) / (panel.Children.Count - 2);
            int position = 0;
            position = (int)(Mouse.GetPosition(panel).Y / height);
            // Enter and leave fire only when the row changes. Row n maps to child n + 1 because
            // the first child is not a row.
            if (index != position)
            {
                //fire leave
                if (index >= 0 && index < panel.Children.Count - 2)
                {
                    mouseLeave(panel.Children[index + 1], null);
                }
                //fire enter
                if (position >= 0 && position < panel.Children.Count - 2)
                {
                    mouseEnter(panel.Children[position + 1], null);

                }
                index = position;
            }
        }
        /// <summary>
        /// Get left on slider
        /// </summary>
        public double GetLeftPosition()
        {
            return Canvas.GetLeft(slider);
        }

        ///<summary>
        ///Set position on scroll window according to new resized window
        ///</summary>
        ///<param name="window">New length of scroll window</param>
        public void Resize(double window)
        {
            double position = Canvas.GetLeft(slider);
            // A slider at 0 or further left is not moved on resize.
            if (position > 0)
            {
                this.SetLeftPosition(position, window);
            }
        }

        /// <summary>
        /// Set new position on the scroll window for both the underlying slider and rectangle
        /// </summary>
        /// <param name="position">New position in pixels</param>
        /// <param name="window">What is the length of scroll window</param>
        public void SetLeftPosition(double position, double window)
        {
            Canvas.SetLeft(slider, position);
            // A negative window updates only the line, not the shaded area.
            if (window >= 0 && rectangle != null)
            {
                if (this.Type == SliderEnum.Start)
                {
                    // The Begin shading runs from the window edge or 0 to the slider. Example:
                    // position 300, window 100 gives left 100 and width 200.
                    if (position > window)
                    {
                        Canvas.SetLeft(rectangle, window);
                        rectangle.Width = position - window;
                    }
                    else
                    {
                        Canvas.SetLeft(rectangle, 0);
                        rectangle.Width = position;
                    }
                }
                else if (this.Type == SliderEnum.End)
                {
                    Canvas.SetLeft(rectangle, position);
                    // The End shading runs from the slider to the window; when the slider is at or
                    // past the window, the previous width is kept.
                    if (position < window)
                    {
                        rectangle.Width = window - position;
                    }
                }
                // Height is Y1 - Y2, which is negative and throws when Y2 is below Y1.
                rectangle.Height = slider.Y1 - slider.Y2;
            }
        }

        /// <summary>
        /// Set visibility for both the slider and rectangle if exists
        /// </summary>
        /// <param name="visibility">Visibility mode</param>
        public void SetVisibility(Visibility visibility)
        {
            slider.Visibility = visibility;
            if (rectangle != null)
            {
                rectangle.Visibility = visibility;
            }
        }

        /// <summary>
        /// Set a new tooltip text for the slider
        /// </summary>
        /// <param name="tooltip">The new tooltip text</param>
        public void SetTooltip(String tooltip)
        {
            this.ToolTip.Content = tooltip;
            this.ToolTip.ToolTip = tooltip;
            slider.ToolTip = ToolTip;
        }

        /// <summary>
        /// Get the absolute position of the slider
        /// </summary>
        /// <param name="beginning">When the log begins</param>
        /// <returns>always zero</returns>
        public double GetAbsolutePosition(DateTime beginning)
        {
            // Ignores beginning and always returns 0.
            TimeSpan span = new TimeSpan();
            return span.TotalSeconds;
        }


        /// <summary>
        /// Get the underlying slider
        /// </summary>
        /// <returns>the underlying slider</returns>
        public Line GetSlider()
        {
            return slider;
        }

        /// <summary>
        /// Set the new line height for both the slider and rectangle
        /// </summary>
        /// <param name="height">The new height</param>
        public void SetHeight(double height)
        {
            slider.Y2 = height;
            if (rectangle != null)
            {
                rectangle.Height = (Math.Abs(height));
                Canvas.SetTop(rectangle, height);
            }
        }
    }
}
