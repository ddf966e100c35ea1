/*
 * Backs a picker dialog where the user types a filter and chooses one item from a list. Each
 * change to Filter starts a delayed search that, after a 500 ms wait, either passes the text to
 * FilterCommand or narrows Items locally by case-insensitive substring match. Setting ItemDisplay
 * picks which property of non-string items is matched, and setting Items resets the shown list to
 * all items.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows.Input;
using Fenmetor.BribeTec.Common;
using Fenmetor.BribeTec.Common.Data;
using Fenmetor.BribeTec.Common.TelemetryEvents;

namespace Fenmetor.BribeTec.Client.Views.CustomControls.PromptDialog
{
    [ExcludeFromCodeCoverage]
    public class PickerPromptDialogViewModel : ObservableObject, IDialogViewModel
    {
        /// <summary>
        /// Debounce delay in milliseconds; a filter change takes effect only if no other change
        /// arrived during this wait.
        /// </summary>
        private const int FilterWaitPeriod = 500;

        private IEnumerable<object> _filteredItems;
        private IEnumerable<object> _items;
        private object _selectedItem;
        private string _itemDisplay;
        /// <summary>
        /// Built by SetWhereFunc when ItemDisplay is set; it reads the current Filter each time it
        /// runs.
        /// </summary>
        private Func<object, bool> _whereFunc;

        private bool _isAutoApplyEnabled;
        private string _filter;

        public ICommand FilterCommand { get; set; }

        public ICommand ApplyCommand { get; set; }

        public string Filter
        {
            get => _filter;
            set
            {
                SetProperty(ref _filter, value);

                // Every change starts its own delayed search; DelayedSearch ignores the ones whose
                // text has since changed.
                Task.Run(DelayedSearch);
            }
        }

        public IEnumerable<object> Items
        {
            get => _items;
            set
            {
                SetProperty(ref _items, value);
                // Assigned to the field directly, so the FilteredItems notification is raised by
                // hand on the next line.
                _filteredItems = _items;
                OnPropertyChanged(nameof(FilteredItems));
            }
        }

        public IEnumerable<object> FilteredItems
        {
            get => _filteredItems;
            set => SetProperty(ref _filteredItems, value);
        }

        public object SelectedItem
        {
            get => _selectedItem;
            set
            {
                SetProperty(ref _selectedItem, value);
                // IsEnabled is computed from SelectedItem, so it is re-announced whenever the
                // selection changes.
                OnPropertyChanged(nameof(IsEnabled));
            }
        }

        public bool IsEnabled => SelectedItem != null;

        public bool IsAutoApplyEnabled
        {
            get => this._isAutoApplyEnabled;
            set => SetProperty(ref _isAutoApplyEnabled, value);
        }

        public bool DefaultFilter { get; set; } = true;

        public string Title { get; set; }

        public string NavigationParameter { get; set; }

        public string ItemDisplay
        {
            get => _itemDisplay;
            set
            {
                SetProperty(ref _itemDisplay, value);
                SetWhereFunc(value);
            }
        }

        public TelemetryEventId TelemetryEventId { get; }

        public bool IsFullScreenDialog { get; set; }

        public IEnumerable<Filter> GetFilters()
        {
            return Enumerable.Empty<Filter>();
        }

        private async Task DelayedSearch()
        {
            var filterBefore = Filter;
            await Task.Delay(FilterWaitPeriod).ConfigureAwait(false);

            // Example: typing "ab" quickly, the search started by "a" finds Filter now "ab" and
            // does nothing, while the one started by "ab" proceeds. An empty filter proceeds
            // regardless, so the list resets.
            if (filterBefore == Filter || string.IsNullOrEmpty(Filter))
            {
                // With DefaultFilter false and a command that accepts the text, filtering is left
                // to FilterCommand.
                if (!DefaultFilter && FilterCommand != null && FilterCommand.CanExecute(Filter))
                {
                    FilterCommand.Execute(Filter);
                }
                else
                {
                    this.FilteredItems = FilterItems();
                }
            }
        }

        private IEnumerable<object> FilterItems()
        {
            // Whitespace-only text counts as no filter and returns all items.
            if (!string.IsNullOrWhiteSpace(this.Filter))
            {
                // Where is deferred, so matching runs when the result is enumerated, against
                // Filter as it is then.
                return this.Items.Where(_whereFunc);
            }
            else
            {
                return this.Items;
            }
        }

        private void SetWhereFunc(string propertyName)
        {
            _whereFunc = item =>
            {
                if (item is string)
                {
                    return item.ToString().ToLowerInvariant().Contains(Filter.ToLowerInvariant());
                }
                else
                {
                    // Non-string items are matched on the property named by ItemDisplay, looked up
                    // by reflection for each item.
                    return item.GetType()
                        .GetRuntimeProperty(propertyName)
                        .GetValue(item)
                        .ToString()
                        .ToLowerInvariant()
                        .Contains(Filter.ToLowerInvariant());
                }
            };
        }
    }
}
