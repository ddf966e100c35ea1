/*
 * Describes a telemetry action by its ActionId, plus a custom root id, area, parent event id and
 * string properties. ShouldUseParentEventId flags whether the parent id applies.
 */
using Fenmetor.BribeTec.Common.TelemetryEvents;
using System.Collections.Generic;

namespace Fenmetor.BribeTec.Common.Telemetry
{
	public interface ITelemetryAction
	{
		TelemetryRootEventId CustomRootId { get; }

		TelemetryArea CustomArea { get; }

		TelemetryActionId ActionId { get; }

		TelemetryEventId CustomParentEventId { get; }

		Dictionary<string, string> CustomProperties { get; }

		bool ShouldUseParentEventId { get; }
	}
}
