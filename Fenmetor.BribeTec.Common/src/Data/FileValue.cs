namespace Fenmetor.BribeTec.Common.Data
{
   using System.Collections.ObjectModel;

   /// <summary>
   /// Represents the FileValues that should be displayed.
   /// </summary>
   public class FileValue : ObservableObject
   {
      /// <summary>
      /// Which of these two is read depends on IsMultiFileEnabled; the other is not cleared when
      /// the flag changes.
      /// </summary>
      private ObservableCollection<FileModel> _multipleFilesValue;
      private FileModel _singleFile;

      /// <summary>
      /// Gets or sets a value indicating whether multi files are enabled.
      /// </summary>
      public bool IsMultiFileEnabled { get; set; }

      /// <summary>
      /// Gets or sets the multi files when IsMultiFileEnabled is true.
      /// </summary>
      public ObservableCollection<FileModel> MultipleFilesValue
      {
         get => _multipleFilesValue;
         set => SetProperty(ref _multipleFilesValue, value);
      }

      /// <summary>
      /// Gets or sets the single file when IsMultiFileEnabled is false.
      /// </summary>
      public FileModel SingleFile
      {
         get => _singleFile;
         set => SetProperty(ref _singleFile, value);
      }
   }
}
