namespace Fenmetor.BribeTec.Common.Data
{
   /// <summary>
   /// The file model.
   /// </summary>
   public class FileModel : ObservableObject
   {
      /// <summary>
      /// Gets or sets the name of the file.
      /// </summary>
      public string FileName { get; set; }

      /// <summary>
      /// Gets or sets the url of the file.
      /// </summary>
      public string Url { get; set; }

      /// <summary>
      /// Gets or sets the content of the file.
      /// </summary>
      public string Base64Content { get; set; }

      /// <summary>
      /// Gets or sets the content type of the file.
      /// </summary>
      public string ContentType { get; set; }
   }
}
