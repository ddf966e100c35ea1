/*
 * Exposes the current CultureInfo as a property that can be read and set.
 */
using System.Globalization;

namespace Fenmetor.BribeTec.Common.Services
{
    public interface ICultureInfo
    {
        CultureInfo CurrentCulture { get; set; }
    }
}
