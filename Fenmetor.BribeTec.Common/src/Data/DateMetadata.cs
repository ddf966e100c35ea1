namespace Fenmetor.BribeTec.Common.Data
{
   /// <summary>
   /// Represents a date field on an ui form.
   /// </summary>
   public class DateMetadata : UiFieldMetadata
   {
      /// <summary>
      /// Initializes a new instance of the <see cref="DateMetadata"/> class.
      /// </summary>
      public DateMetadata()
         : base(UIFieldTypes.DatePicker)
      {
      }
   }
}
