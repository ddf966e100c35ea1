/*
 * Computes the great-circle distance between two latitude/longitude points with the haversine
 * formula and returns it as a Distance that holds metres.
 */
using System;

namespace Fenmetor.BribeTec.Common.Data.Geolocation
{
    /// <summary>
    /// A point on the earth in degrees. Distances are great-circle distances on a sphere of the
    /// earth's mean radius.
    /// </summary>
    public class Position
    {
        /// <summary>
        /// Because the formula gives an angle, this radius alone sets the unit: the result is in
        /// metres.
        /// </summary>
        private const double EarthRadiusInMeters = 6371008.8;

        public Position(double latitude, double longitude)
        {
            Latitude = latitude;
            Longitude = longitude;
        }

        public double Latitude { get; }

        public double Longitude { get; }

        public Distance GetDistanceTo(Position other)
        {
            // Math.Sin and Math.Cos take radians, so every degree value is converted first.
            double ToRadians(double degrees) => degrees * Math.PI / 180;
            var deltaLatitude = ToRadians(other.Latitude - Latitude);
            var deltaLongitude = ToRadians(other.Longitude - Longitude);
            var a = Math.Pow(Math.Sin(deltaLatitude / 2), 2)
                + Math.Cos(ToRadians(Latitude)) * Math.Cos(ToRadians(other.Latitude)) * Math.Pow(Math.Sin(deltaLongitude / 2), 2);
            // Two equator points one degree apart give a ≈ 7.615e-5, an angle ≈ 0.0174533 rad, and
            // about 111195 m.
            return Distance.FromMeters(EarthRadiusInMeters * 2 * Math.Atan2(Math.Sqrt(a), Math.Sqrt(1 - a)));
        }
    }

    /// <summary>
    /// The private constructor leaves FromMeters as the only way to build a Distance from outside.
    /// </summary>
    public struct Distance
    {
        private Distance(double meters)
        {
            TotalMeters = meters;
        }

        public double TotalMeters { get; }

        public static Distance FromMeters(double meters) => new Distance(meters);
    }
}
