/*
 * Maps ProductType values to Products members, mostly by identical name, for callers that need the
 * Products form of a single type.
 */
namespace Fenmetor.BribeTec.Common.Data
{
    public static class ProductTypeExtensions
    {
        public static Products ToFlag(this ProductType type)
        {
            switch (type)
            {                
                case ProductType.LongTermOffice:
                    return Products.LongTermOffice;
                case ProductType.MeetingRoom:
                    return Products.MeetingRoom;
                case ProductType.Workstation:
                    return Products.Workstation;
                case ProductType.VideoConference:
                    return Products.VideoConference;
                case ProductType.Parking:
                    return Products.Parking;
                case ProductType.DayOffice:
                    return Products.DayOffice;
                case ProductType.Storage:
                    return Products.Storage;
                case ProductType.VirtualOffice:
                    return Products.VirtualOffice;
                case ProductType.Netspace:
                    return Products.Netspace;
                case ProductType.DayCampus:
                    return Products.DayCampus;
                case ProductType.WorkspaceRecovery:
                    return Products.WorkspaceRecovery;
                // ThirdPartyMembership is the one listed case that maps to a differently named
                // member, ShortTermOffice.
                case ProductType.ThirdPartyMembership:
                    return Products.ShortTermOffice;
                // Any value not listed, such as an integer cast to ProductType, becomes
                // LongTermOffice, so the result cannot tell it apart from a real LongTermOffice
                // input.
                default:
                    return Products.LongTermOffice;
            }
        }
    }
}
