/*
 * Telemetry that drops every screen, dialog, action, debug and error event, returning finished
 * tasks for errors, while CreateTracker hands off to the static Telemetry.CreateTracker so code
 * that times its work still gets a tracker.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Fenmetor.BribeTec.Common;
using Fenmetor.BribeTec.Common.Telemetry;
using Fenmetor.BribeTec.Diagnostics;

namespace FenmetorBribeTec.Tests.Support
{
    /// <summary>Telemetry for tests: trackers of the real Diagnostics part, events dropped.</summary>
    public class QuietTelemetry : ITelemetryService
    {
        public void TrackScreenEvent(IViewModel viewModel) { }

        public void TrackDialogEvent(IDialogViewModel dialog, IViewModel parentPage) { }

        public void TrackActionEvent(ITelemetryAction action) { }

        public void TrackDebugInfo(Dictionary<string, string> customProperties) { }

        public Task TrackError(Exception exception) => Task.CompletedTask;

        public Task TrackError(Exception exception, Dictionary<string, string> properties) => Task.CompletedTask;

        /// <summary>
        /// Both the name and the caller member name are passed through unchanged.
        /// </summary>
        public ITracker CreateTracker(string name, string callerMemberName = "") => Telemetry.CreateTracker(name, callerMemberName);
    }
}
