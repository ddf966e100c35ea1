namespace Fenmetor.BribeTec.Common.Data
{
   using Newtonsoft.Json;

   /// <summary>
   /// The bribetec external reference detail.
   /// </summary>
   public class ExternalReferenceId
   {
      /// <summary>
      /// Gets or sets the system name.
      /// </summary>
      [JsonProperty("systemName")]
      public string SystemName { get; set; }

      /// <summary>
      /// Gets or sets the identifier.
      /// </summary>
      [JsonProperty("identifier")]
      public string Identifier { get; set; }
   }
}
