using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using Fenmetor.BribeTec.Client.Core.Common;
using Fenmetor.BribeTec.Client.Core.Utils.Commands;
using Fenmetor.BribeTec.Common.Data;
using Fenmetor.BribeTec.Common.TelemetryEvents;

namespace Fenmetor.BribeTec.Client.Core.ViewModels.Dialog
{
    /// <summary>
    /// Filter of the availability calendars: one switch per inventory type, led by "All", and the
    /// period the grid shows. "All" on means every type on; turning a type off turns "All" off.
    /// </summary>
    public class CalendarAvailabilityFilterViewModel : BaseDialogViewModel
    {
        private const string AllOptionName = "All";

        private readonly TelemetryEventId _telemetryEventId;
        private ObservableCollection<Option> _options;
        private ObservableCollection<Option> _viewTypes;
        private Option _selectedViewType;
        private AsyncCommand _applyCommand;
        private bool _isSyncingSwitches;

        public CalendarAvailabilityFilterViewModel(IEnumerable<Option> options, IEnumerable<Option> viewTypes, TelemetryEventId telemetryEventId)
        {
            _telemetryEventId = telemetryEventId;
            Options = new ObservableCollection<Option>(options ?? Enumerable.Empty<Option>());
            ViewTypes = new ObservableCollection<Option>(viewTypes ?? Enumerable.Empty<Option>());
            SelectedViewType = DefaultViewType;
            ClearCommand = new AsyncCommand(ExecuteClearCommandAsync);
        }

        public override TelemetryEventId TelemetryEventId => _telemetryEventId;

        /// <summary>
        /// The inventory types; the calendar replaces them when it loads another centre or period.
        /// </summary>
        public ObservableCollection<Option> Options
        {
            get => _options;
            set
            {
                if (_options != null)
                {
                    foreach (var option in _options)
                    {
                        option.PropertyChanged -= Option_PropertyChanged;
                    }
                }

                SetProperty(ref _options, value ?? new ObservableCollection<Option>());
                foreach (var option in _options)
                {
                    option.PropertyChanged += Option_PropertyChanged;
                }

                OnPropertyChanged(nameof(AllSwitch));
                ApplyCommand?.ChangeCanExecute();
            }
        }

        /// <summary>
        /// The "All" switch, or null while the types have not been loaded.
        /// </summary>
        public Option AllSwitch => Options.FirstOrDefault(x => x.Name == AllOptionName);

        public ObservableCollection<Option> ViewTypes
        {
            get => _viewTypes;
            set => SetProperty(ref _viewTypes, value);
        }

        public Option SelectedViewType
        {
            get => _selectedViewType;
            set => SetProperty(ref _selectedViewType, value);
        }

        /// <summary>
        /// Set by the calendar: it closes the dialog and reloads with the chosen filter.
        /// </summary>
        public AsyncCommand ApplyCommand
        {
            get => _applyCommand;
            set => SetProperty(ref _applyCommand, value);
        }

        public AsyncCommand ClearCommand { get; }

        private Option DefaultViewType => ViewTypes.FirstOrDefault(x => x.IsDefault) ?? ViewTypes.FirstOrDefault();

        /// <summary>
        /// The chips of the applied filter: the chosen types unless "All" is on, and the period
        /// unless it is the default one.
        /// </summary>
        public IEnumerable<Option> GetOptionFilters()
        {
            var filters = AllSwitch?.IsSelected == true
                ? new List<Option>()
                : Options.Where(x => x.IsSelected && x.Name != AllOptionName).ToList();

            if (SelectedViewType != null && SelectedViewType != DefaultViewType)
            {
                filters.Add(SelectedViewType);
            }

            return filters;
        }

        /// <summary>
        /// Removing a period chip goes back to the default period; removing a type chip turns that
        /// type off.
        /// </summary>
        public void RemoveOptionFilter(Option filter)
        {
            if (filter == null)
            {
                return;
            }

            if (ViewTypes.Contains(filter))
            {
                SelectedViewType = DefaultViewType;
            }
            else
            {
                var option = Options.FirstOrDefault(x => x == filter || x.Name == filter.Name);
                if (option != null)
                {
                    option.IsSelected = false;
                }
            }
        }

        public override void RemoveFilters()
        {
            if (AllSwitch != null)
            {
                AllSwitch.IsSelected = true;
            }
            else
            {
                foreach (var option in Options)
                {
                    option.IsSelected = true;
                }
            }

            SelectedViewType = DefaultViewType;
        }

        private void Option_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName != nameof(Option.IsSelected) || _isSyncingSwitches)
            {
                ApplyCommand?.ChangeCanExecute();
                return;
            }

            _isSyncingSwitches = true;
            try
            {
                var option = (Option)sender;
                var all = AllSwitch;
                if (option == all)
                {
                    foreach (var type in Options.Where(x => x != all))
                    {
                        type.IsSelected = all.IsSelected;
                    }
                }
                else if (all != null)
                {
                    all.IsSelected = Options.Where(x => x != all).All(x => x.IsSelected);
                }
            }
            finally
            {
                _isSyncingSwitches = false;
            }

            ApplyCommand?.ChangeCanExecute();
        }

        /// <summary>
        /// Every type on and the default period, applied at once.
        /// </summary>
        private async Task ExecuteClearCommandAsync()
        {
            RemoveFilters();
            if (ApplyCommand != null)
            {
                await ApplyCommand.ExecuteAsync().ConfigureAwait(false);
            }
        }
    }
}
