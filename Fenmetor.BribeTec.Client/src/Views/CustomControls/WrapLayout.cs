using System;
using Xamarin.Forms;

namespace Fenmetor.BribeTec.Client.Layout
{
    /// <summary>
    /// Lays its children out left to right at their requested sizes, starting a new line when the
    /// next child does not fit the width.
    /// </summary>
    public class WrapLayout : Layout<View>
    {
        /// <summary>Room between the children and between the lines.</summary>
        private const double Spacing = 6;

        protected override SizeRequest OnMeasure(double widthConstraint, double heightConstraint)
        {
            var size = Arrange(widthConstraint, null);
            return new SizeRequest(size);
        }

        protected override void LayoutChildren(double x, double y, double width, double height)
        {
            Arrange(width, new Point(x, y));
        }

        /// <summary>
        /// Walks the children line by line within the width and, when an origin is given, places
        /// them. Returns the size the children take.
        /// </summary>
        private Size Arrange(double width, Point? origin)
        {
            double lineX = 0, lineY = 0, lineHeight = 0, usedWidth = 0;

            foreach (var child in Children)
            {
                if (!child.IsVisible)
                {
                    continue;
                }

                var measured = child.Measure(width, double.PositiveInfinity, MeasureFlags.IncludeMargins).Request;

                // A child that cannot be measured yet (no size) takes no room.
                var request = new Size(Math.Max(measured.Width, 0), Math.Max(measured.Height, 0));

                // A child that does not fit on the current line starts the next one, unless it is
                // the first on its line.
                if (lineX > 0 && lineX + request.Width > width)
                {
                    lineX = 0;
                    lineY += lineHeight + Spacing;
                    lineHeight = 0;
                }

                if (origin.HasValue)
                {
                    LayoutChildIntoBoundingRegion(child, new Rectangle(origin.Value.X + lineX, origin.Value.Y + lineY, request.Width, request.Height));
                }

                lineX += request.Width + Spacing;
                lineHeight = Math.Max(lineHeight, request.Height);
                usedWidth = Math.Max(usedWidth, lineX - Spacing);
            }

            return new Size(usedWidth, lineY + lineHeight);
        }
    }
}
