/*
 * Picks a Xamarin.Forms item template, giving EmployeeStatus items that have a ReturnDate the
 * vacation template and everything else the default one.
 */
using Fenmetor.BribeTec.Common.Data;
using Xamarin.Forms;

namespace Fenmetor.BribeTec.Client.Views
{
    public class EmployeeStatusDataTemplateSelector : DataTemplateSelector
    {
        public DataTemplate DefaultTemplate { get; set; }
        public DataTemplate OnVacationTemplate { get; set; }

        protected override DataTemplate OnSelectTemplate(object item, BindableObject container)
        {
            // Null items and any non-EmployeeStatus item get DefaultTemplate; either template
            // property returns null if it was never assigned.
            return item is EmployeeStatus && ((EmployeeStatus)item).ReturnDate != null ? OnVacationTemplate : DefaultTemplate;
        }
    }
}
