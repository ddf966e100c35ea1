namespace Fenmetor.BribeTec.Client.Converters
{
    /// <summary>
    /// The colours of the booking bars of the calendars, by booking status and selection. Each
    /// member's name is the key of its colour in the app resources.
    /// </summary>
    public enum CheckInOutColorsEnum
    {
        BookingBackgroundWhite,
        ProvisionalBookingColor,
        ProvisionalBookingColorIsSelected,
        ProvisionalOnlineLock,
        ProvisionalOnlineLockIsSelected,
        CheckedIn,
        CheckedInIsSelected,
        CheckedOut,
        CheckedOutIsSelected,
        Confirmed,
        ConfirmedIsSelected,
        FutureRenewal,
        Unavailable
    }
}
