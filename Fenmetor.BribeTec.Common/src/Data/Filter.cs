namespace Fenmetor.BribeTec.Common.Data
{
   /// <summary>
   /// Represents a Filter.
   /// </summary>
   public class Filter : ObservableObject
   {
      /// <summary>
      /// Gets or sets the value.
      /// </summary>
      public string Value { get; set; }

      /// <summary>
      /// Gets or sets the filter type.
      /// </summary>
      public string FilterType { get; set; }
   }
}
