/*
 * Lists device types. Shared is 0, so an unset field reads as Shared rather than as None (4) or
 * Unknown (2).
 */
namespace Fenmetor.BribeTec.Common.Services
{
    public enum DeviceType
    {
		Shared,
        Personal,
        Unknown,
        Computer,
        None,
        Phone,
        Web
    }
}
