/*
 * Converts DeviceType to and from its int value for storage or transfer.
 */
using Fenmetor.BribeTec.Common.Data.Service;
using Fenmetor.BribeTec.Common.Util;
using Fenmetor.BribeTec.Common.Helpers;
namespace Fenmetor.BribeTec.Common.Services
{
    public static class DeviceTypeExtensions
    {
        public static int SerializeDeviceType(this DeviceType deviceType )
        {
            return (int)deviceType;
        }
        public static DeviceType DeserializeDeviceType(this int deviceType)
        {
            // The cast does no range check, so an int with no named DeviceType member still yields
            // a DeviceType value.
            return (DeviceType)deviceType;
        }

    }
}
