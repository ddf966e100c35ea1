/*
 * Chooses which of four settable templates displays a form field, going by the field's type, so
 * the template properties should be set before items are bound.
 */
using Fenmetor.BribeTec.Common.Data;
using Xamarin.Forms;

namespace Fenmetor.BribeTec.Client.Views.ItTicketing
{
	public class WorkflowItemTemplateSelector : DataTemplateSelector
	{
		public DataTemplate DatePickerTemplate { get; set; }

		public DataTemplate DropdownTemplate { get; set; }

		public DataTemplate FileUploadTemplate { get; set; }

		public DataTemplate TextInputTemplate { get; set; }

		protected override DataTemplate OnSelectTemplate(object item, BindableObject container)
		{
			// Items that are not field metadata get no template.
			if (!(item is UiFieldMetadata uiFieldMetadata))
				return null;

			// Any field type besides these three falls back to the text input template.
			return uiFieldMetadata.FieldType switch
			{
				UIFieldTypes.DatePicker => DatePickerTemplate,
				UIFieldTypes.Dropdown => DropdownTemplate,
				UIFieldTypes.FileUpload => FileUploadTemplate,
				_ => TextInputTemplate
			};
		}
	}
}
