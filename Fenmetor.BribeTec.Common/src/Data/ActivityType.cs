/*
 * Kinds of activity, numbered explicitly from 0 to 5.
 */
namespace Fenmetor.BribeTec.Common.Data
{
    public enum ActivityType
    {
        CheckedIn = 0,
        Sick = 1,
        OnVacation = 2,
        CheckOutForLunch = 3,
        ReturnFromLunch = 4,
        CheckOut = 5,
    }
}
