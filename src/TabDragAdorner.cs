/*
 * Draws one caller-supplied Rectangle over the adorned element to mark where a dragged tab would
 * be inserted. The constructor registers the rectangle as the sole visual and logical child.
 * UpdatePosition stores a new point and forces a layout pass, and ArrangeOverride then places the
 * rectangle there.
 */
using System;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Shapes;

namespace QuickLauncher
{
    // タブ並び替えでドラッグ中の挿入位置を視覚化する線
    public class TabDragAdorner : Adorner
    {
        private readonly Rectangle indicator;
        private Point position;

        public TabDragAdorner(UIElement adornedElement, Rectangle indicatorVisual)
            : base(adornedElement)
        {
            indicator = indicatorVisual;
            position = new Point(0, 0);
            AddVisualChild(indicator);
            AddLogicalChild(indicator);
        }

        public void UpdatePosition(double x, double y)
        {
            position = new Point(x, y);
            InvalidateVisual();
        }

        protected override int VisualChildrenCount => 1;

        protected override Visual GetVisualChild(int index)
        {
            // Only index 0 exists, matching VisualChildrenCount of 1.
            if (index != 0) throw new ArgumentOutOfRangeException();
            return indicator;
        }

        protected override Size ArrangeOverride(Size finalSize)
        {
            double topOffset = 10; // とりあえず適当に 10 にしている

            // Only X comes from UpdatePosition; the top is fixed at 10, and the rectangle's own
            // Width and Height set its size.
            indicator.Arrange(new Rect(position.X, topOffset, indicator.Width, indicator.Height));
            return finalSize;
        }
    }
}
