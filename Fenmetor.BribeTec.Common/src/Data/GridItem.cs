namespace Fenmetor.BribeTec.Common.Data
{
   using System.Linq;

   /// <summary>
   /// Represents the grid item of the gird view.
   /// </summary>
   public class GridItem
   {
      /// <summary>
      /// Gets or sets the value of the start column in the grid item.
      /// </summary>        
      public int Column { get; set; }
      /// <summary>
      /// Gets or sets the value of the column span in the grid item.
      /// </summary>        
      public int ColumnSpan { get; set; }

      /// <summary>
      /// Gets or sets the offset from the beginning of the grid cell to where the booking should be displayed from.
      /// </summary>
      public double StartOffset { get; set; }

      /// <summary>
      /// Gets or sets the offset from the beginning of the last grid cell to where the booking should finish at.
      /// </summary>
      public double EndOffset { get; set; }
   }
}
