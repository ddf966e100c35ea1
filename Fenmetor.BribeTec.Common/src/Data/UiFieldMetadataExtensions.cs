namespace Fenmetor.BribeTec.Common.Data
{
   using System.Collections.Generic;
   using System.Linq;
   using Fenmetor.BribeTec.Common.Data.Service;
   using Fenmetor.BribeTec.Common.Helpers;

   /// <summary>
   /// Represents an extension for converting a <see cref="UiFieldMetadata"/> to a Dto.
   /// </summary>
   public static class UiFieldMetadataExtensions
   {
      /// <summary>
      /// Transform from UiFieldMetadata to <see cref="ExternalReference"/>List.
      /// </summary>
      /// <param name="uiFieldMetadata">The instance of <see cref="UiFieldMetadata"/>.</param>
      /// <returns>ExternalReference.</returns>
      public static IEnumerable<ExternalReference> ToDto(this UiFieldMetadata uiFieldMetadata)
      {
         if (uiFieldMetadata == null)
         {
            return Enumerable.Empty<ExternalReference>();
         }

         // File fields may produce several references, one per file, so they take their own
         // conversion.
         if (uiFieldMetadata is FileFieldMetaData fileFieldMetadata)
         {
            return fileFieldMetadata.ToDto();
         }

         return new List<ExternalReference>()
         {
            new ExternalReference()
            {
               // Other fields always produce exactly one reference, named by Description and
               // carrying GetValue, which may be null.
               SystemName = uiFieldMetadata.Description,
               Identifier = uiFieldMetadata.GetValue(),
            },
         };
      }
   }
}
