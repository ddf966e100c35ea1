using Fenmetor.BribeTec.Common.Services;

namespace Fenmetor.BribeTec.Client.ViewModels
{
    /// <summary>
    /// A card of the device type picker. The texts start as translation keys named after the device
    /// type (e.g. "DeviceTypeComputerTitle"); the picker translates them.
    /// </summary>
    public class DeviceTypeChoice
    {
        public DeviceTypeChoice(DeviceType deviceType)
        {
            DeviceType = deviceType;
            Title = $"DeviceType{deviceType}Title";
            Description = $"DeviceType{deviceType}Description";
            HelpTextTitle = $"DeviceType{deviceType}HelpTitle";
            HelpText = $"DeviceType{deviceType}HelpText";
            Icon = deviceType == DeviceType.Phone ? "th-telephone" : "th-computer";
        }

        public DeviceType DeviceType { get; }

        public string Icon { get; }

        public string Title { get; set; }

        public string Description { get; set; }

        public string HelpTextTitle { get; set; }

        public string HelpText { get; set; }
    }
}
