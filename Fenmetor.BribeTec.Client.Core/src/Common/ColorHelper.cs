/*
 * Maps a category to a hex colour string; Customer, Centre and Contact each get their own colour,
 * while Advisor and every unlisted category share one value.
 */
using Fenmetor.BribeTec.Common.Data;

namespace Fenmetor.BribeTec.Client.Core.Common
{
    public static class ColorHelper
    {
        public static string GetColorByCategory(CategoryType category)
        {
            switch (category)
            {
                case CategoryType.Customer: return "#37BC9B";
                case CategoryType.Centre: return "#4A89DC";
                case CategoryType.Advisor: return "#0093B4";
                case CategoryType.Contact: return "#D770AD";
                default: return "#0093B4";
            }
        }
    }
}
