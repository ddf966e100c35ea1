/*
 * Holds the current device type, which can be read, set or forgotten.
 */
namespace Fenmetor.BribeTec.Common.Services
{
    public interface IDeviceTypeService
    {
        DeviceType CurrentDeviceType { get; set; }

        void ForgetDeviceType();
    }
}
