namespace Fenmetor.BribeTec.Common.Data
{
   /// <summary>
   /// Represents a text field on a ui form.
   /// </summary>
   public class TextFieldMetadata : UiFieldMetadata
   {
      /// <summary>
      /// Initializes a new instance of the <see cref="TextFieldMetadata"/> class.
      /// </summary>
      public TextFieldMetadata()
         : base(UIFieldTypes.TextInput)
      {
      }
   }
}
