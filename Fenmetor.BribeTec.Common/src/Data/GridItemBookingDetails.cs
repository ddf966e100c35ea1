namespace Fenmetor.BribeTec.Common.Data
{
   /// <summary>
   /// Represents the grid item of the gird view.
   /// </summary>
   public class GridItemBookingDetails : GridItem
   {
      /// <summary>
      /// Gets or set the Booking Details in the grid item.
      /// </summary>
      public BookingDetails BookingDetails { get; set; }
   }
}
