/*
 * Defines two product enums with different numbering. ProductType uses codes in steps of 1000, and
 * ParkingBayMonthly shares 7000 with Parking, so the two compare equal and a stored 7000 cannot
 * say which was meant. Products is a [Flags] set whose members add up, e.g. MeetingRoom |
 * Workstation is 258.
 */
using System;

namespace Fenmetor.BribeTec.Common.Data
{
    public enum ProductType
    {
        LongTermOffice = 1000,
        ShortTermOffice = 2000,
        MeetingRoom = 3000,
        Workstation = 4000,
        VideoConference = 6000,
        Parking = 7000,
        DayOffice = 8000,
        Storage = 9000,
        VirtualOffice = 10000,
        ExpressPod = 11000,
        ExpressMeetingRoom = 12000,
        Netspace = 13000,
        DayCampus = 14000,
        Membership = 15000,
        WorkspaceRecovery = 16000,
        ThirdPartyMembership = 17000,
        ParkingBayMonthly = 7000
    }

    [Flags]
    public enum Products
    {
        LongTermOffice = 1,
        /// <summary>
        /// ShortTermOffice, ExpressPod, ExpressMeetingRoom and ThirdPartyMembership are all 0, so
        /// they equal each other and a flag test against any of them is true for every value.
        /// </summary>
        ShortTermOffice = 0,
        MeetingRoom = 256,
        Workstation = 2,
        VideoConference = 512,
        Parking = 4,
        DayOffice = 1024,
        Storage = 8,
        VirtualOffice = 16,
        ExpressPod = 0,
        ExpressMeetingRoom = 0,
        Netspace = 32,
        DayCampus = 8192,
        BusinessWorld = 64,
        WorkspaceRecovery = 128,
        ThirdPartyMembership = 0
    }
}
