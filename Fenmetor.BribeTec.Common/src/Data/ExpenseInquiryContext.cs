namespace Fenmetor.BribeTec.Common.Data
{
   using System.Linq;
   using System.Text;

   /// <summary>
   /// Expense Inquiry context.
   /// </summary>
   public class ExpenseInquiryContext 
   {
      /// <summary>
      /// Gets or sets the amount.
      /// </summary>
      public string Amount { get; set; }

      /// <summary>
      /// Gets or sets the currency.
      /// </summary>
      public string Currency { get; set; }

      /// <summary>
      /// Gets or sets the transaction ID from the receipt.
      /// </summary>
      public string ClaimReference { get; set; }

      /// <summary>
      /// Gets or sets the description.
      /// </summary>
      public string Description { get; set; }

      /// <summary>
      /// Gets or sets the UserInfo.
      /// </summary>
      public UserInfo UserInfo { get; set; }

      /// <summary>
      /// Gets or sets the document.
      /// </summary>
      public FileFieldMetaData Document { get; set; }

      /// <summary>
      /// Gets the all Document File NAmes.
      /// </summary>
      public string DocumentFileNames
      {
         get
         {
            // Each name is followed by ", " and a newline, including the last, so the text always
            // ends with a trailing separator.
            if (Document != null)
            {
               var builder = new StringBuilder();
               // A document with no files yields an empty string, while no document at all yields
               // null.
               foreach (var docs in Document?.FileValue?.Value?.MultipleFilesValue ?? Enumerable.Empty<FileModel>())
               {
                  builder.Append(docs.FileName + ", " + "\n");
               }

               return builder.ToString();
            }

            return null;
         }
      }
   }
}
