/*
 * Treats navigation items as equal when their Id strings match and hashes by Id, so sets and
 * Distinct keep one item per Id.
 */
namespace Fenmetor.BribeTec.Common.Data
{
    using System.Collections.Generic;

    public class NavigationItemEqualityComparer : IEqualityComparer<NavigationItem>
    {
        public bool Equals(NavigationItem x, NavigationItem y)
        {
            return x.Id == y.Id;
        }

        public int GetHashCode(NavigationItem obj)
        {
            return obj.Id.GetHashCode();
        }
    }
}
