/*
 * Draws a small black triangle near the right edge of the adorned element, pointing up for
 * ascending and down for descending sort.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Documents;

namespace Rendario.Infra.LogViewer.Classes
{
    public class SortAdorner : Adorner
    {
        private static readonly Geometry _DescGeometry = Geometry.Parse("M 0,0 L 10,0 L 5,5 Z");
        private static readonly Geometry _AscGeometry = Geometry.Parse("M 0,5 L 10,5 L 5,0 Z");

        public ListSortDirection Direction { get; private set; }

        public SortAdorner(UIElement element, ListSortDirection dir)
            : base(element)
        {
            this.Direction = dir;
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            base.OnRender(drawingContext);

            // Elements narrower than 20 get no arrow.
            if (AdornedElement.RenderSize.Width < 20)
                return;

            // The triangle is 10 wide and 5 tall; for a 100 by 25 element the shift is (85, 10),
            // ending 5 pixels from the right edge and centred vertically.
            drawingContext.PushTransform(
              new TranslateTransform(
                AdornedElement.RenderSize.Width - 15,
                (AdornedElement.RenderSize.Height - 5) / 2));

            drawingContext.DrawGeometry(Brushes.Black, null,
              Direction == ListSortDirection.Ascending ?
                _AscGeometry : _DescGeometry);

            // Pop undoes the transform so later drawing isn't shifted.
            drawingContext.Pop();
        }
    }
}
