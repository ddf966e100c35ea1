/*
 * Turns a file upload field into service references so its files can travel with a request. A null
 * field yields an empty sequence. In multi-file mode each file becomes one reference under a fixed
 * system name; otherwise the single file becomes one reference named by the field's description.
 * Each identifier is the file name and its base64 content joined by a comma, so "a.pdf" with
 * content "QUJD" gives "a.pdf,QUJD".
 */
namespace Fenmetor.BribeTec.Common.Data
{
   using System.Collections.Generic;
   using System.Linq;
   using Fenmetor.BribeTec.Common.Data.Service;

   /// <summary>
   /// Represents extensions for FileFieldMetadata region.
   /// </summary>
   public static class FileMetadataExtensions
   {
      /// <summary>
      /// Transform from FileFieldMetadata to <see cref="ExternalReference"/>.
      /// </summary>
      /// <param name="fileFieldMetadata">The instance of <see cref="FileFieldMetaData"/>.</param>
      /// <returns>ExternalReference.</returns>
      public static IEnumerable<ExternalReference> ToDto(this FileFieldMetaData fileFieldMetadata)
      {
         if (fileFieldMetadata == null)
         {
            return Enumerable.Empty<ExternalReference>();
         }

         var systemReferences = new List<ExternalReference>();

         // When neither a single file nor a file collection is set, nothing was uploaded, so the
         // list stays empty.
         if (fileFieldMetadata.FileValue?.Value?.SingleFile == null && fileFieldMetadata.FileValue?.Value?.MultipleFilesValue == null)
         {
            return systemReferences;
         }

         if (fileFieldMetadata.FileValue.Value.IsMultiFileEnabled)
         {
            // An empty collection adds no references, giving an empty list.
            foreach (var doc in fileFieldMetadata.FileValue.Value.MultipleFilesValue)
            {
               systemReferences.Add(new ExternalReference
               {
                  SystemName = "Samanage/Attachment",
                  Identifier = doc.FileName + "," + doc.Base64Content,
               });
            }
         }
         else
         {
            systemReferences.Add(new ExternalReference
            {
               SystemName = fileFieldMetadata.Description,
               Identifier = fileFieldMetadata.FileValue.Value.SingleFile.FileName + "," + fileFieldMetadata.FileValue.Value.SingleFile.Base64Content,
            });
         }

         return systemReferences;
      }
   }
}
