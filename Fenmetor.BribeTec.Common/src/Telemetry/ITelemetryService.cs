/*
 * Records screen views from view models, dialogs with their parent page, actions, debug properties
 * and errors, and creates named trackers.
 */
using Fenmetor.BribeTec.Common.TelemetryEvents;
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;

namespace Fenmetor.BribeTec.Common.Telemetry
{
	public interface ITelemetryService
	{
		void TrackScreenEvent(IViewModel viewModel);

		void TrackDialogEvent(IDialogViewModel dialog, IViewModel parentPage);

		void TrackActionEvent(ITelemetryAction action);

		void TrackDebugInfo(Dictionary<string, string> сustomProperties);

		Task TrackError(Exception exception);

		Task TrackError(Exception exception, Dictionary<string, string> properties);

		/// <summary>
		/// When the argument is omitted, CallerMemberName fills callerMemberName with the name of
		/// the calling method or property.
		/// </summary>
		ITracker CreateTracker(string name, [CallerMemberName] string callerMemberName = "");
	}
}
