namespace Fenmetor.BribeTec.Common.Data
{
   using Fenmetor.BribeTec.Common.Data.Validation;

    /// <summary>
    /// A representation of an email field.
    /// </summary>
    public class EmailFieldMetadata : TextFieldMetadata
    {
      /// <summary>
      /// Initializes a new instance of the <see cref="EmailFieldMetadata"/> class.
      /// </summary>
      /// <param name="description">The field description.</param>
      public EmailFieldMetadata(string description)
      {
         Description = description;
         // The email rule is added at construction, so it applies whether or not the field is
         // required.
         Value.Validations.Add(new EmailValidationRule<string>());
      }
   }
}
