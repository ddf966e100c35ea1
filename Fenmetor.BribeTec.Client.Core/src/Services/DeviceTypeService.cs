/*
 * Persists the device type in settings under the DeviceType key, reading Unknown when nothing is
 * stored.
 */
using Fenmetor.BribeTec.Common.Services;

namespace Fenmetor.BribeTec.Client.Core.Services
{
    public class DeviceTypeService : IDeviceTypeService
    {
        private readonly ISettingsService _settingsService;

        public DeviceTypeService(ISettingsService settingsService)
        {
            _settingsService = settingsService;
        }

        public DeviceType CurrentDeviceType
        {
            get => _settingsService.GetValue("DeviceType", DeviceType.Unknown.SerializeDeviceType())
                      .DeserializeDeviceType();
            set
            {
                // The write is skipped when the value equals the stored one. Because the read
                // already defaults to Unknown, ForgetDeviceType writes nothing when no type was
                // ever saved.
                if (CurrentDeviceType != value)
                {
                    _settingsService.AddOrUpdateValue("DeviceType", value.SerializeDeviceType());
                }
            }
        }

        public void ForgetDeviceType() => CurrentDeviceType = DeviceType.Unknown;
    }
}
