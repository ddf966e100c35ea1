namespace Fenmetor.BribeTec.Common.Data
{
   using Newtonsoft.Json;

   /// <summary>
   /// The bribetec extended datum.
   /// </summary>
   public class ExtendedDatum
   {
      /// <summary>
      /// Gets or sets the key.
      /// </summary>
      [JsonProperty("key")]
      public string Key { get; set; }

      /// <summary>
      /// Gets or sets the value.
      /// </summary>
      [JsonProperty("value")]
      public string Value { get; set; }
   }
}
