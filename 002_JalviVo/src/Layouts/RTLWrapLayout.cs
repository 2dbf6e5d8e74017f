using System;
using Xamarin.Forms;

namespace JalviVo.Layouts
{
    /// <summary>
    /// Lays its visible children out in equal cells, as many to a row as fit the width, filling
    /// each row from right to left. A cell is as wide as the widest child (wider when the row has
    /// room to share) and as tall as the tallest.
    /// </summary>
    public class RTLWrapLayout : Layout<View>
    {
        protected override SizeRequest OnMeasure(double widthConstraint, double heightConstraint)
        {
            var layoutData = GetLayoutData(widthConstraint);
            if (layoutData.VisibleChildCount == 0)
            {
                return new SizeRequest();
            }

            return new SizeRequest(new Size(layoutData.CellSize.Width * layoutData.Columns,
                                            layoutData.CellSize.Height * layoutData.Rows));
        }

        protected override void LayoutChildren(double x, double y, double width, double height)
        {
            var layoutData = GetLayoutData(width);
            if (layoutData.VisibleChildCount == 0)
            {
                return;
            }

            var cellSize = layoutData.CellSize;
            var column = 0;
            var row = 0;
            foreach (var child in Children)
            {
                if (!child.IsVisible)
                {
                    continue;
                }

                // Column 0 is the rightmost cell of the row.
                var cellX = x + width - (column + 1) * cellSize.Width;
                LayoutChildIntoBoundingRegion(child, new Rectangle(new Point(cellX, y + row * cellSize.Height), cellSize));

                if (++column == layoutData.Columns)
                {
                    column = 0;
                    row++;
                }
            }
        }

        /// <summary>
        /// The columns are the whole cells of the widest child that fit the width (at least one);
        /// with a finite width the cells share it equally.
        /// </summary>
        private LayoutData GetLayoutData(double width)
        {
            var visibleChildCount = 0;
            var maxChildWidth = 0d;
            foreach (var child in Children)
            {
                if (child.IsVisible)
                {
                    visibleChildCount++;
                    maxChildWidth = Math.Max(maxChildWidth, Measure(child, double.PositiveInfinity).Width);
                }
            }

            if (visibleChildCount == 0)
            {
                return new LayoutData();
            }

            var columns = double.IsPositiveInfinity(width) || maxChildWidth <= 0
                ? visibleChildCount
                : Math.Max(1, Math.Min(visibleChildCount, (int)(width / maxChildWidth)));
            var rows = (visibleChildCount + columns - 1) / columns;
            var cellWidth = double.IsPositiveInfinity(width) ? maxChildWidth : width / columns;

            // Text that wraps is taller in a narrower cell, so heights are measured at the cell
            // width.
            var cellHeight = 0d;
            foreach (var child in Children)
            {
                if (child.IsVisible)
                {
                    cellHeight = Math.Max(cellHeight, Measure(child, cellWidth).Height);
                }
            }

            return new LayoutData(visibleChildCount, new Size(cellWidth, cellHeight), rows, columns);
        }

        private static Size Measure(View child, double width)
        {
            return child.Measure(width, double.PositiveInfinity, MeasureFlags.IncludeMargins).Request;
        }
    }
}
