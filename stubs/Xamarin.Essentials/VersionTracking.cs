// Stand-in for Xamarin.Essentials' VersionTracking (its netstandard build only throws), written
// from the caller AppVersionHelper.cs: Track, CurrentVersion, CurrentBuild, PreviousVersion,
// IsFirstLaunchEver, IsFirstLaunchForCurrentVersion. The version is the running program's (entry
// assembly) version; the versions launched so far are kept, in launch order, in a store of
// Preferences of their own, so Preferences.Clear() of the default store does not forget them.
using System;
using System.Linq;
using System.Reflection;

namespace Xamarin.Essentials
{
    public static class VersionTracking
    {
        private const string Store = "VersionTracking";
        private const string VersionsKey = "versions";
        private static readonly object Gate = new object();
        private static bool _tracked;
        private static bool _isFirstLaunchEver;
        private static bool _isFirstLaunchForCurrentVersion;
        private static string _previousVersion;

        private static Version AppVersion => Assembly.GetEntryAssembly()?.GetName().Version ?? new Version(1, 0, 0, 0);

        public static string CurrentVersion => AppVersion.ToString();

        public static string CurrentBuild => AppVersion.Build.ToString();

        public static bool IsFirstLaunchEver { get { Track(); return _isFirstLaunchEver; } }

        public static bool IsFirstLaunchForCurrentVersion { get { Track(); return _isFirstLaunchForCurrentVersion; } }

        /// <summary>The version launched before the current one in the launch history, null if none.</summary>
        public static string PreviousVersion { get { Track(); return _previousVersion; } }

        /// <summary>Records this launch's version once per process; the other members read what it found.</summary>
        public static void Track()
        {
            lock (Gate)
            {
                if (_tracked)
                {
                    return;
                }
                var versions = Preferences.Read(Store, VersionsKey, "", s => s).Split('|', StringSplitOptions.RemoveEmptyEntries).ToList();
                var current = CurrentVersion;
                _isFirstLaunchEver = versions.Count == 0;
                _isFirstLaunchForCurrentVersion = !versions.Contains(current);
                if (_isFirstLaunchForCurrentVersion)
                {
                    versions.Add(current);
                    Preferences.Write(Store, VersionsKey, string.Join("|", versions));
                }
                var index = versions.IndexOf(current);
                _previousVersion = index > 0 ? versions[index - 1] : null;
                _tracked = true;
            }
        }
    }
}
