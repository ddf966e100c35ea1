namespace Fenmetor.BribeTec.Common.Data
{
   using System.Linq;
   using System.Text.RegularExpressions;

   /// <summary>
   /// Represents a Dropdown field on an ui form.
   /// </summary>
   public class DropDownMetadata : UiFieldMetadata
   {
      /// <summary>
      /// Initializes a new instance of the <see cref="DropDownMetadata"/> class.
      /// </summary>
      public DropDownMetadata()
         : base(UIFieldTypes.Dropdown)
      {
      }

      /// <summary>
      /// Gets or sets the value options.
      /// </summary>
      public string[] ValueOptions { get; set; }

      /// <inheritdoc/>
      public override void LoadDto(string description, string[] values)
      {
         base.LoadDto(description, values);

         // values must have at least three entries, else this throws; the third entry carries the
         // options.
         if (values[2].StartsWith("ValueOptions"))
         {
            if (description.Equals("Opening Time") || description.Equals("Closing Time"))
            {
               // Time options are split on every comma and only the prefix is stripped, so times
               // keep their own colons.
               ValueOptions = values[2].Split(',');
               ValueOptions = ValueOptions[0].Contains("ValueOptions:") ? ValueOptions.Select(x => x.Replace("ValueOptions:", string.Empty)).ToArray() : ValueOptions;
            }
            else
            {
               string[] tmp = values[2].Split(':');
               if (tmp.Length >= 2)
               {
                  // Other options split on commas not followed by whitespace, so "a, b" stays one
                  // option; empty entries are dropped.
                  ValueOptions = Regex.Split(tmp[1], @",(?!\s)").Where(x => !string.IsNullOrWhiteSpace(x)).ToArray();
               }
            }
         }
      }
   }
}
