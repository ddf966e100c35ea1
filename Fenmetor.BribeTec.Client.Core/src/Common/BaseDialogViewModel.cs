using System.Collections.Generic;
using System.Linq;
using Fenmetor.BribeTec.Common;
using Fenmetor.BribeTec.Common.Data;
using Fenmetor.BribeTec.Common.TelemetryEvents;

namespace Fenmetor.BribeTec.Client.Core.Common
{
    /// <summary>
    /// Base of the view models shown as dialog content (INavigationService.TryDisplayDialogWithContent).
    /// It needs no services: the screen that opens a dialog wires its commands.
    /// </summary>
    public abstract class BaseDialogViewModel : ObservableObject, IDialogViewModel
    {
        private string _title = string.Empty;
        private string _navigationParameter;
        private bool _isFullScreenDialog;
        private CategoryType _category;

        public string Title
        {
            get => _title;
            set => SetProperty(ref _title, value);
        }

        public string NavigationParameter
        {
            get => _navigationParameter;
            set => SetProperty(ref _navigationParameter, value);
        }

        public bool IsFullScreenDialog
        {
            get => _isFullScreenDialog;
            set => SetProperty(ref _isFullScreenDialog, value);
        }

        /// <summary>
        /// The area the dialog belongs to; the opener sets it so that the dialog takes its colours.
        /// </summary>
        public CategoryType Category
        {
            get => _category;
            set => SetProperty(ref _category, value);
        }

        public abstract TelemetryEventId TelemetryEventId { get; }

        /// <summary>
        /// The chips of the filters the dialog applies; a dialog that filters nothing has none.
        /// </summary>
        public virtual IEnumerable<Filter> GetFilters() => Enumerable.Empty<Filter>();

        /// <summary>
        /// Puts every filter of the dialog back to its default. A dialog that filters nothing has
        /// nothing to reset.
        /// </summary>
        public virtual void RemoveFilters()
        {
        }
    }
}
