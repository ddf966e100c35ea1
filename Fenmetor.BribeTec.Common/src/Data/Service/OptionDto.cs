/*
 * Flat set of true/false flags for which actions and features apply, such as moves, product
 * changes, renewal amendments and termination requests. There are no JSON attributes, so names map
 * by the serializer's default rules, and every flag starts as false until set.
 */
namespace Fenmetor.BribeTec.Common.Data.Service
{
    public class OptionDto
    {
        public bool HasVideoConferencing { get; set; }
        public bool IsTerminable { get; set; }
        public bool IsFreeVisit { get; set; }
        public bool IsCommunityMeetingRoom { get; set; }
        public bool IsAgent { get; set; }
        public bool AmendUpcomingRenewalPrice { get; set; }
        public bool AmendUpcomingRenewal { get; set; }
        public bool AmendRecentRenewal { get; set; }
        public bool RenewRecentTermination { get; set; }
        public bool MoveWithinThisCentre { get; set; }
        public bool MoveToAnotherCentre { get; set; }
        public bool ChangeProduct { get; set; }
        public bool UpgradeDowngradeProduct { get; set; }
        public bool RequestToEarlyTerminate { get; set; }
        public bool RequestFullCancellation { get; set; }
    }
}
