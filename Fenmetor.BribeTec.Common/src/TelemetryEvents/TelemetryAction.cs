/*
 * Base for telemetry actions: an immutable set of ids, area, parent-event choice and custom
 * properties fixed at construction. The shorter constructors fill in defaults and chain to one of
 * two full constructors. One takes a parent event id; the other leaves CustomParentEventId at its
 * default value. Unless a caller says otherwise, the root id and area are their Default members,
 * ShouldUseParentEventId is true and the custom properties start as a new empty dictionary.
 */
using System.Collections.Generic;
using Fenmetor.BribeTec.Common.Telemetry;

namespace Fenmetor.BribeTec.Common.TelemetryEvents
{
    public abstract class TelemetryAction : ITelemetryAction
    {
        protected TelemetryAction(TelemetryActionId actionId) : this(actionId, new Dictionary<string, string>())
        {
        }

        /// <summary>
        /// Full form without a parent event id; CustomParentEventId keeps the default of its type.
        /// </summary>
        protected TelemetryAction(TelemetryActionId actionId, TelemetryRootEventId customRootId, TelemetryArea customArea, bool shouldUseParentEventId, Dictionary<string, string> customProperties)
        {
            ActionId = actionId;
            CustomArea = customArea;
            CustomRootId = customRootId;
            // The dictionary is stored as passed, so later changes the caller makes to it are seen
            // through CustomProperties.
            CustomProperties = customProperties;
            ShouldUseParentEventId = shouldUseParentEventId;
        }

        /// <summary>
        /// Full form that also records an explicit parent event id.
        /// </summary>
        protected TelemetryAction(TelemetryActionId actionId, TelemetryRootEventId customRootId, TelemetryEventId parentEventId, TelemetryArea customArea, bool shouldUseParentEventId, Dictionary<string, string> customProperties)
        {
            ActionId = actionId;
            CustomRootId = customRootId;
            CustomArea = customArea;
            CustomParentEventId = parentEventId;
            CustomProperties = customProperties;
            ShouldUseParentEventId = shouldUseParentEventId;
        }

        /// <summary>
        /// Through this chain, an action built from an id alone ends with root Default, area
        /// Default, ShouldUseParentEventId true and an empty dictionary.
        /// </summary>
        protected TelemetryAction(TelemetryActionId actionId, Dictionary<string, string> customProperties) : this(actionId, TelemetryRootEventId.Default, TelemetryArea.Default, true, customProperties)
        {
        }

        /// <summary>
        /// Supplies an empty dictionary for a caller-chosen root and area.
        /// </summary>
        protected TelemetryAction(TelemetryActionId actionId, TelemetryRootEventId customRootId, TelemetryArea customArea, bool shouldUseParentEventId = true) : this(actionId, customRootId, customArea, shouldUseParentEventId, new Dictionary<string, string>())
        {
        }

        protected TelemetryAction(TelemetryActionId actionId, TelemetryRootEventId customRootId, TelemetryEventId parentEventId, TelemetryArea customArea, bool shouldUseParentEventId = true) : this(actionId, customRootId, parentEventId, customArea, shouldUseParentEventId, new Dictionary<string, string>())
        {
        }

        public TelemetryRootEventId CustomRootId { get; }
        public TelemetryArea CustomArea { get; }
        public TelemetryActionId ActionId { get; }
        public TelemetryEventId CustomParentEventId { get; }
        public Dictionary<string, string> CustomProperties { get; }
        public bool ShouldUseParentEventId { get; }
    }
}
