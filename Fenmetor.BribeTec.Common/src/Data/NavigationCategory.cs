/*
 * Observable navigation category with id, title, target type and icon; IsSelected raises change
 * notifications so bound views update.
 */
namespace Fenmetor.BribeTec.Common.Data
{
    public class NavigationCategory : ObservableObject
    {
        private bool _isSelected;

        public int Id { get; set; }

        public string Title { get; set; }

        public bool IsSelected
        {
            get { return _isSelected; }
            set { SetProperty(ref _isSelected, value); }  // Updates and notifies
        }

        public string TargetType { get; set; }

        public string Icon { get; set; }
    }
}
