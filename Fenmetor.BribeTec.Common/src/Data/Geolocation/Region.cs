/*
 * Describes an immutable circular area by center and radius. Equality and hashing use only
 * Identifier, so regions with equal identifiers match even when centers differ, and CompareTo
 * reports every object as equal.
 */
using System;

namespace Fenmetor.BribeTec.Common.Data.Geolocation
{
    public class Region : IComparable
    {
        public Region(string identifier, Position center, Distance radius)
        {
            Identifier = identifier;
            Center = center;
            Radius = radius;
        }

        public string Identifier { get; }
        public Position Center { get; }
        public Distance Radius { get; }

        public int CompareTo(object obj)
        {
            return 0;
        }

        public override bool Equals(object obj) => obj is Region other ? Identifier.Equals(other.Identifier) : Identifier.Equals(obj);
        public override int GetHashCode() => Identifier.GetHashCode();
    }
}
