/*
 * Exposes the device's culture as a read-only CultureInfo.
 */
using System.Globalization;

namespace Fenmetor.BribeTec.Common.Services
{
    public interface ILocalize
    {
        CultureInfo DeviceCultureInfo { get; }
    }
}
