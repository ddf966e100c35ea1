using System.Collections.Generic;

namespace Fenmetor.BribeTec.Common.Data.Geolocation
{
    /// <summary>
    /// Orders positions nearest first by their distance in metres to the point of origin. Equal
    /// distances compare as 0.
    /// </summary>
    public class PositionClosestComparer : IComparer<Position>
    {
        readonly Position _pointOfOrigin = null;

        public PositionClosestComparer(Position pointOfOrigin)
        {
            _pointOfOrigin = pointOfOrigin;
        }
        /// <summary>
        ///     Comparison of positions
        /// </summary>
        /// <returns>
        ///     -1 = x is closer to the point of origin than y <br></br>
        ///     0 = x and y are the same distance to the point of origin <br></br>
        ///     1 = x is further away from the point of origin than y <br></br>
        /// </returns>
        public int Compare(Position x, Position y)
        {
            // Both distances are recomputed on every call, so a sort does two distance
            // calculations per comparison.
            return x.GetDistanceTo(_pointOfOrigin).TotalMeters.CompareTo(y.GetDistanceTo(_pointOfOrigin).TotalMeters);
        }
    }
}
