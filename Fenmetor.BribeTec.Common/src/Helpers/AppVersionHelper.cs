/*
 * Exposes the app's version and launch history from Xamarin.Essentials VersionTracking. Each value
 * is read on first access and kept in a field for later reads. The constructor calls
 * VersionTracking.Track so the current version is recorded before any property is read.
 */
using System.Diagnostics.CodeAnalysis;
using Xamarin.Essentials;

namespace Fenmetor.BribeTec.Common.Helpers
{
    [ExcludeFromCodeCoverage]
    public class AppVersionHelper : IAppVersionHelper
    {
        private string _version;
        private string _build;
        private bool? _isFirstLaunchForCurrentVersion;
        private bool? _isFirstLaunchEver;
        private string _previousVersion;

        public AppVersionHelper()
        {
            VersionTracking.Track();
        }

        public string Version
        {
            get
            {
                // The cache test is on null, so while VersionTracking returns null the value is
                // read again on each access.
                if (_version == null)
                {
                    _version = VersionTracking.CurrentVersion;
                }

                return _version;
            }
        }

        public string Build
        {
            get
            {
                _build = _build ?? VersionTracking.CurrentBuild;
                return _build;
            }
        }

        public bool IsFirstLaunchForCurrentVersion
        {
            get
            {
                // The nullable field is set on the first read and holds a bool from then on. Later
                // reads return the same answer for the life of this object.
                _isFirstLaunchForCurrentVersion = _isFirstLaunchForCurrentVersion ?? VersionTracking.IsFirstLaunchForCurrentVersion;
                return _isFirstLaunchForCurrentVersion.Value;
            }
        }

        public bool IsFirstLaunchEver
        {
            get
            {
                _isFirstLaunchEver = _isFirstLaunchEver ?? VersionTracking.IsFirstLaunchEver;
                return _isFirstLaunchEver.Value;
            }
        }

        public string PreviousVersion
        {
            get
            {
                // A null result is not cached and is fetched again on every read.
                if (_previousVersion == null)
                {
                    _previousVersion = VersionTracking.PreviousVersion;
                }

                return _previousVersion;
            }
        }
    }
}
