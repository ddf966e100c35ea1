using System.Diagnostics.CodeAnalysis;
using Xamarin.Forms;

namespace Fenmetor.BribeTec.Client.Views.CustomControls
{
    /// <summary>
    /// This is a temporary solution for getting popup to work for Xamarin.
    /// </summary>
    [ExcludeFromCodeCoverage]
    public class PickerViewTemplateSelector : DataTemplateSelector
    {
        /// <summary>
        /// Gets the full template.
        /// </summary>
        /// <value>
        /// The full template.
        /// </value>
        public DataTemplate FullTemplate { get; set; }

        /// <summary>
        /// Gets the compact template.
        /// </summary>
        /// <value>
        /// The compact template.
        /// </value>
        public DataTemplate CompactTemplate { get; set; }

        /// <summary>
        /// Gets the popup.
        /// </summary>
        /// <value>
        /// The popup.
        /// </value>
        public CountryCodePopUp Popup { get; set; }

        /// <summary>
        /// When implemented in a derived class, returns an appropriate <see cref="T:Xamarin.Forms.DataTemplate" /> based on custom logic.
        /// </summary>
        /// <param name="item">The data object for which to select the template.</param>
        /// <param name="container">The data-bound object.</param>
        /// <returns>
        /// Returns a <see cref="T:Xamarin.Forms.DataTemplate" /> to use for displaying <paramref name="item" />.
        /// </returns>
        protected override DataTemplate OnSelectTemplate(object item, BindableObject container)
        {
            // The choice depends only on the popup, never on the item, so every row in one list
            // gets the same template. A null Popup, or any display mode other than the exact,
            // case-sensitive "CountryName", falls back to FullTemplate; if the chosen template
            // property is unset, null is returned, so both templates must be assigned before the
            // list renders.
            return Popup?.DisplayMode == "CountryName" ? CompactTemplate : FullTemplate;
        }
    }
}
