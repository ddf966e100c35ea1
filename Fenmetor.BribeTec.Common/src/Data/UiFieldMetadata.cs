namespace Fenmetor.BribeTec.Common.Data
{
   using System.Linq;
   using System.Windows.Input;
   using Fenmetor.BribeTec.Common.Data.Service;
   using Fenmetor.BribeTec.Common.Data.Validation;

   /// <summary>
   /// The ui field base meta data.
   /// </summary>
   public class UiFieldMetadata : ObservableObject
   {
      private bool _required;

      /// <summary>
      /// Initializes a new instance of the <see cref="UiFieldMetadata"/> class.
      /// </summary>
      /// <param name="type">The field type.</param>
      public UiFieldMetadata(UIFieldTypes type = UIFieldTypes.TextInput)
      {
         FieldType = type;

         // Every field starts valid with an empty rule list until Required or a subclass adds
         // rules.
         Value = new ValidatableObject<string>
         {
            IsValid = true,
         };
      }

      /// <summary>
      /// Gets or sets the field weight, this is the amount of rows that will be shared by the field.
      /// This is generally only required for Multi-Field rows.
      /// </summary>
      public int FieldWeight { get; set; } = 1;

      /// <summary>
      /// Gets or sets a value indicating whether the field will be edited.
      /// </summary>
      public bool IsEditable { get; set; } = true;

      /// <summary>
      /// Gets a value indicating whether the validation rules pass.
      /// </summary>
      public virtual bool IsValid
      {
         get
         {
            if (Value == null)
            {
               // A field with no value object counts as invalid.
               return false;
            }

            return Value.Validate();
         }
      }

      /// <summary>
      /// Gets or sets the description.
      /// </summary>
      public string Description { get; set; }

      /// <summary>
      /// Gets the display description.
      /// </summary>
      public string DisplayDescription => Required
            ? Description + "*"
            : Description;

      /// <summary>
      /// Gets or sets a value indicating whether the field is required.
      /// </summary>
      public bool Required
      {
         get => _required;

         set
         {
            // SetRequired runs only on a change, so setting the same value twice adds no rule.
            if (_required != value)
            {
               _required = value;
               SetRequired(value);
            }
         }
      }

      /// <summary>
      /// Gets or sets the UI field type.
      /// </summary>
      public UIFieldTypes FieldType { get; set; }

      /// <summary>
      /// Gets or sets the command executed after the field is no longer in focus.
      /// </summary>
      public ICommand UnfocusedCommand { get; set; }

      /// <summary>
      /// Gets or sets the value that will be sent to the API.
      /// </summary>
      public ValidatableObject<string> Value { get; set; }

      /// <summary>
      /// Create a new instance of <see cref="UiFieldMetadata"/>.
      /// </summary>
      /// <param name="type">Field type.</param>
      /// <returns>A new instance of the retrieved type.</returns>
      public static UiFieldMetadata CreateFieldMetadata(string type)
      {
         // Unknown type strings fall back to a text field rather than failing.
         switch (type)
         {
            case "TypeOf:File":
               return new FileFieldMetaData();
            case "TypeOf:Enumeration":
               return new DropDownMetadata();
            case "TypeOf:Date":
               return new DateMetadata();
            case "TypeOf:String":
            default:
               return new TextFieldMetadata();
         }
      }

      /// <summary>
      /// Converts a <see cref="ExternalReference"/> to a <see cref="UiFieldMetadata"/>.
      /// </summary>
      /// <param name="externalReference">External reference.</param>
      /// <returns>UiFieldMetadata Instance.</returns>
      public static UiFieldMetadata FromDto(ExternalReference externalReference)
      {
         // The identifier must contain '|' to be parsed; otherwise null is returned.
         if (string.IsNullOrEmpty(externalReference?.Identifier) || !externalReference.Identifier.Contains("|"))
         {
            return null;
         }

         var split = externalReference.Identifier.Split('|');

         // split[1] is the type, e.g. "Required|TypeOf:Date|..." gives a date field; index 0 is
         // the required flag.
         var metadata = CreateFieldMetadata(split[1]);
         metadata.LoadDto(externalReference.SystemName, split);

         return metadata;
      }

      /// <summary>
      /// Gets the description for the field.
      /// Note: FileFields will display a different description.
      /// </summary>
      /// <returns>The description.</returns>
      public virtual string GetDescription()
      {
         // Return the default.
         return Value?.Value;
      }

      /// <summary>
      /// Gets the value for the field.
      /// Note: FileFields will display a different value.
      /// </summary>
      /// <returns>The value.</returns>
      public virtual string GetValue()
      {
         // Return the default.
         return Value?.Value;
      }

      /// <summary>
      /// Load the dto into the hydrated values.
      /// </summary>
      /// <param name="description">The description.</param>
      /// <param name="values">The values.</param>
      public virtual void LoadDto(string description, string[] values)
      {
         Description = description;
         // Only the exact text "Required" marks the field required; any other text leaves it
         // optional.
         Required = values[0] == "Required";
      }

      /// <summary>
      /// Set field value to required.
      /// </summary>
      /// <param name="isRequired">Is field required.</param>
      protected virtual void SetRequired(bool isRequired)
      {
         // This runs from the Required setter, so Value must already be set; the constructor
         // guarantees that.
         if (isRequired && !Value.Validations.OfType<RequiredValidationRule<string>>().Any())
         {
            Value.Validations.Add(new RequiredValidationRule<string>());
         }
         else if (!isRequired && Value.Validations.OfType<RequiredValidationRule<string>>().Any())
         {
            Value.Validations.RemoveAll(rule => rule is RequiredValidationRule<string>);
         }
      }
   }
}
