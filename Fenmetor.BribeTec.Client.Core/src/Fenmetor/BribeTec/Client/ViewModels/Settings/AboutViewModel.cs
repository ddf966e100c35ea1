using Fenmetor.BribeTec.Client.Core.Common;
using Fenmetor.BribeTec.Common;
using Fenmetor.BribeTec.Common.Services;
using Fenmetor.BribeTec.Common.TelemetryEvents;

namespace Fenmetor.BribeTec.Client.ViewModels.Settings
{
    /// <summary>
    /// About view model.
    /// </summary>
    public class AboutViewModel : SubBaseViewModel
    {
        /// <summary>
        /// Title and version are read once here. AppVersionInfo returns the same string as
        /// AppVersion, and neither changes afterwards.
        /// </summary>
        public AboutViewModel(IBaseServiceProvider baseServiceProvider, IAppVersionHelper appVersionHelper)
            : base(baseServiceProvider)
        {
            Title = Translator.Translate("AboutTitle");
            AppVersion = appVersionHelper.Version;
        }

        /// <inheritdoc/>
        public override TelemetryEventId TelemetryEventId => TelemetryEventId.None;

        /// <inheritdoc/>
        public override TelemetryRootEventId TelemetryRootEventId => TelemetryRootEventId.About;

        /// <summary>
        /// Gets app version.
        /// </summary>
        public string AppVersion { get; }

        /// <summary>
        /// Gets a string containing app version information.
        /// </summary>
        public string AppVersionInfo => AppVersion;
    }
}
