namespace Fenmetor.BribeTec.Common.Data
{
   using System.Linq;
   using Fenmetor.BribeTec.Common.Data.Validation;

   /// <summary>
   /// A representation of an a file upload field.
   /// </summary>
   public class FileFieldMetaData : UiFieldMetadata
   {
      private ValidatableObject<FileValue> _fileValue;
      private int _maximumFileSize;

      /// <summary>
      /// Initializes a new instance of the <see cref="FileFieldMetaData"/> class.
      /// </summary>
      /// <param name="isMultipleFile">true if MultiFile is enabled, default is false. </param>
      public FileFieldMetaData(bool isMultipleFile = false)
         : base(UIFieldTypes.TextInput)
      {
         // The base is built as a text input and then switched, so FieldType ends as FileUpload.
         FieldType = UIFieldTypes.FileUpload;
         FileValue = new ValidatableObject<FileValue>
         {
            Value = new FileValue
            {
               IsMultiFileEnabled = isMultipleFile,
            },
            IsValid = true,
         };

         // A file field spans four rows in a multi-field row.
         FieldWeight = 4;
         // A fresh, valid string value is kept so base logic that reads Value does not meet null.
         Value = new ValidatableObject<string>
         {
            IsValid = true,
         };
      }

      /// <summary>
      /// Gets or sets the maximum size that a files most not exceed.
      /// </summary>
      public int MaximumFileSize
      {
         get { return _maximumFileSize; }
         set { SetProperty(ref _maximumFileSize, value); }
      }

      /// <summary>
      /// Gets or sets the file value.
      /// </summary>
      public ValidatableObject<FileValue> FileValue
      {
         get => _fileValue;
         set => SetProperty(ref _fileValue, value);
      }

      /// <inheritdoc/>
      public override bool IsValid => FileValue.Validate();

      /// <inheritdoc/>
      public override string GetDescription()
      {
         if (FileValue?.Value == null)
         {
            return string.Empty;
         }
         else if (FileValue.Value.IsMultiFileEnabled)
         {
            if (FileValue.Value.MultipleFilesValue == null || !FileValue.Value.MultipleFilesValue.Any())
            {
               return string.Empty;
            }

            // One file gives "1 file uploaded", three give "3 files uploaded".
            var value = FileValue.Value.MultipleFilesValue.Count;

            return value == 1 ? $"1 file uploaded" : $"{FileValue.Value.MultipleFilesValue.Count} files uploaded";
         }
         else
         {
            return FileValue.Value.SingleFile == null ? string.Empty : "1 file uploaded";
         }
      }

      /// <inheritdoc/>
      protected override void SetRequired(bool isRequired)
      {
         // The required rule is added at most once and removed entirely, so toggling never stacks
         // duplicates.
         if (isRequired && !FileValue.Validations.OfType<RequiredFileValidationRule<FileValue>>().Any())
         {
            FileValue.Validations.Add(new RequiredFileValidationRule<FileValue>());
         }
         else if (!isRequired && FileValue.Validations.OfType<RequiredFileValidationRule<FileValue>>().Any())
         {
            FileValue.Validations.RemoveAll(rule => rule is RequiredFileValidationRule<FileValue>);
         }
      }
   }
}
