/*
 * Value type grouping a visible child count, a cell size and row and column counts, set only
 * through its constructor.
 */
namespace JalviVo.Layouts
{
    using Xamarin.Forms;

    struct LayoutData
    {
        public int VisibleChildCount { get; private set; }
        public Size CellSize { get; private set; }
        public int Rows { get; private set; }
        public int Columns { get; private set; }

        public LayoutData(int visibleChildCount, Size cellSize, int rows, int columns)
        {
            // Assigning default first lets the constructor use the auto-property setters before
            // every backing field is set.
            this = default(LayoutData);

            this.VisibleChildCount = visibleChildCount;
            this.CellSize = cellSize;
            this.Rows = rows;
            this.Columns = columns;
        }
    }
}
