using Fenmetor.BribeTec.Common;

namespace Fenmetor.BribeTec.Client.Core.Data
{
    /// <summary>
    /// A day status the user can pick on My Status: the label shown and the value sent to the
    /// server (the day status description).
    /// </summary>
    public class Status : ObservableObject
    {
        private bool _isSelected;

        public string StatusName { get; set; }

        public string StatusValue { get; set; }

        /// <summary>
        /// True for the status the user has today; the page ticks it.
        /// </summary>
        public bool IsSelected
        {
            get => _isSelected;
            set => SetProperty(ref _isSelected, value);
        }
    }
}
