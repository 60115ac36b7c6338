// Stand-in for the Tizen platform (Tizen.UI.Layouts): a grid of rows and an absolute layout with
// proportional bounds.
using System.Collections.Generic;
using System.Linq;

namespace Tizen.UI.Layouts
{
    public enum GridLength
    {
        Star,
        Auto
    }

    public enum AbsoluteLayoutFlags
    {
        None,
        All
    }

    // Rows only: an Auto row takes its children's height with margins, the Star rows share the
    // rest equally. No definitions is one Star row.
    public class Grid : ViewGroup
    {
        public List<GridLength> RowDefinitions { get; } = new List<GridLength>();
        public Thickness Padding { get; set; }

        List<GridLength> Rows => RowDefinitions.Count > 0 ? RowDefinitions : new List<GridLength> { GridLength.Star };

        float RowHeight(int row) => Children.Where(c => c.GridRow == row)
            .Select(c => c.Measured().Height + c.LayoutMargin.Top + c.LayoutMargin.Bottom).DefaultIfEmpty(0).Max();

        internal override Size Natural() => new Size(
            Children.Select(c => c.Measured().Width + c.LayoutMargin.Left + c.LayoutMargin.Right).DefaultIfEmpty(0).Max() + Padding.Left + Padding.Right,
            Enumerable.Range(0, Rows.Count).Sum(RowHeight) + Padding.Top + Padding.Bottom);

        internal override void PlaceChild(View child)
        {
            var rows = Rows;
            var autoHeight = Enumerable.Range(0, rows.Count).Where(row => rows[row] == GridLength.Auto).Sum(RowHeight);
            var starHeight = (Height - Padding.Top - Padding.Bottom - autoHeight) / rows.Count(row => row == GridLength.Star);
            var heights = Enumerable.Range(0, rows.Count).Select(row => rows[row] == GridLength.Auto ? RowHeight(row) : starHeight).ToList();
            child.PlaceIn(new Rect(Padding.Left, Padding.Top + heights.Take(child.GridRow).Sum(), Width - Padding.Left - Padding.Right, heights[child.GridRow]));
        }
    }

    // A child with LayoutFlags All is placed by its proportional LayoutBounds; others by X and Y.
    public class AbsoluteLayout : ViewGroup
    {
        internal override void PlaceChild(View child)
        {
            if (child.AbsoluteFlags != AbsoluteLayoutFlags.All)
            {
                base.PlaceChild(child);
                return;
            }

            var bounds = child.AbsoluteBounds;
            float width = bounds.Width * Width, height = bounds.Height * Height;
            child.Place(bounds.X * (Width - width), bounds.Y * (Height - height), width, height);
        }
    }
}
