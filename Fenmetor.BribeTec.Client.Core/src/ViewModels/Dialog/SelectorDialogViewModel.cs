/*
 * Single-choice selector over a list of options. SelectCommand sets SelectedOption, and its setter
 * moves the IsSelected flag from the old option to the new one. The option marked IsDefault is
 * chosen at construction and again by RemoveFilters. GetFilters returns a chip holding the
 * selected option's description only when that option is not the default. Clear resets the
 * selection and then runs ApplyCommand, if one is set, with the reset option.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using Fenmetor.BribeTec.Client.Core.Common;
using Fenmetor.BribeTec.Client.Core.Utils.Commands;
using Fenmetor.BribeTec.Common.Data;
using Fenmetor.BribeTec.Common.TelemetryEvents;
using Xamarin.Forms;
using System.Linq;

namespace Fenmetor.BribeTec.Client.Core.ViewModels.Dialog
{
    public class SelectorDialogViewModel : BaseDialogViewModel
    {
        private List<Filter> _filters = new List<Filter>();
        private ObservableCollection<Option> _options;
        private Option _selectedOption;
        private TelemetryEventId _telemetryEventId;

        public SelectorDialogViewModel(IEnumerable<Option> filterOptions,   TelemetryEventId telemetryEventId)
        {
            SelectCommand = new Command<Option>(option => SelectedOption = option);
            ClearCommand = new AsyncCommand(ExecuteClearCommand);
            // With null options, both Options and SelectedOption stay null; RemoveFilters guards
            // against this.
            if (filterOptions != null)
            {
                Options = new ObservableCollection<Option>(filterOptions);
                // If no option is marked default, nothing is selected; if several are, the first
                // one wins.
                SelectedOption = Options.FirstOrDefault(x => x.IsDefault);
            }
            _telemetryEventId = telemetryEventId;
        }

        public Command<Option> SelectCommand { get; }

        public AsyncCommand<Option> ApplyCommand { get; set; }

        public AsyncCommand ClearCommand { get; }

        public override TelemetryEventId TelemetryEventId => _telemetryEventId;

        public ObservableCollection<Option> Options
        {
            get => _options;
            set => SetProperty(ref _options, value);
        }

        public List<Filter> Filters
        {
            get => _filters;
            set => SetProperty(ref _filters, value);
        }

        public Option SelectedOption
        {
            get => _selectedOption;
            set
            {
                // The old option is unflagged before the new one is flagged, so selecting the
                // already-selected option still leaves it selected.
                if (_selectedOption != null)
                {
                    _selectedOption.IsSelected = false;
                }

                if (value != null)
                {
                    value.IsSelected = true;
                }

                SetProperty(ref _selectedOption, value);
            }
        }

        public override void RemoveFilters()
        {
            if (Options != null)
            {
                SelectedOption = Options.FirstOrDefault(x => x.IsDefault);
            }
        }

        public override IEnumerable<Filter> GetFilters()
        {
            // The chip is added to Filters even for the default option; only the return value
            // below is empty in that case.
            _filters.Clear();

            if (_selectedOption != null)
            {
                Filter filter = new Filter
                {
                    Value = _selectedOption.Description
                };

                Filters.Add(filter);
            }

            return (_selectedOption != null && !_selectedOption.IsDefault) ? Filters.AsEnumerable() : Enumerable.Empty<Filter>();
        }

        private async Task ExecuteClearCommand()
        {
            RemoveFilters();
            if (ApplyCommand != null)
            {
                // The reset option is passed on, and it may be null when no option is marked
                // default.
                await ApplyCommand.ExecuteAsync(SelectedOption);
            }
        }
    }
}
