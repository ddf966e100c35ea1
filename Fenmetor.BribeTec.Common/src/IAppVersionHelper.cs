/*
 * App version and build, the previous version, and first-launch flags both overall and per
 * version.
 */
namespace Fenmetor.BribeTec.Common
{
    public interface IAppVersionHelper
    {
        string Version { get; }

        string Build { get; }

        bool IsFirstLaunchForCurrentVersion { get; }

        bool IsFirstLaunchEver { get; }

        string PreviousVersion { get; }
    }
}
