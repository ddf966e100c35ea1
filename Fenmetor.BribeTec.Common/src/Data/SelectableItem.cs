/*
 * Pairs a display name with a selection flag that notifies through SetProperty; DisplayName
 * changes are not reported.
 */
namespace Fenmetor.BribeTec.Common.Data
{
    public class SelectableItem : ObservableObject
	{
        private bool _isSelected;

		public string DisplayName { get; set; }

		public bool IsSelected
		{
			get { return _isSelected; }
			set { SetProperty(ref _isSelected, value); }
		}
	}
}
