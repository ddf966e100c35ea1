/*
 * Tests whether a position lies within a circle by comparing its distance from the center with the
 * radius, boundary inclusive; the center-plus-distance overload wraps its arguments in an unnamed
 * Region.
 */
namespace Fenmetor.BribeTec.Common.Data.Geolocation
{
    public static class PositionUtils
    {
        public static bool IsPositionInside(this Region region, Position position)
        {
            Distance distance = region.Center.GetDistanceTo(position);
            bool isInsideRegion = distance.TotalMeters <= region.Radius.TotalMeters;
            return isInsideRegion;
        }

        public static bool IsPositionInside(this Position center, Position position, Distance distance)
        {
            return new Region(null, center, distance).IsPositionInside(position);
        }
    }
}
