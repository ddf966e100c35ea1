/*
 * Holds the choices of a documents-and-emails filter dialog (a document category, an optional date
 * range and a centre scope) and turns the non-default ones into Filter chips. Setting the category
 * or centre list also selects its default entry: category Id 0, or the choice marked IsDefault. A
 * list must therefore be assigned before GetFilters, RemoveFilter or the clear command read it.
 * GetFilters rebuilds the shared Filters list, and each chip's FilterType names the property it
 * came from, which RemoveFilter uses to put just that property back to its default.
 */
using Fenmetor.BribeTec.Common.Data;
using Fenmetor.BribeTec.Common.Data.Service;
using Fenmetor.BribeTec.Common.Services;
using Fenmetor.BribeTec.Common.TelemetryEvents;
using Fenmetor.BribeTec.Common.Util.FormatSource;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Fenmetor.BribeTec.Client.Core.ViewModels.Dialog.Date
{
    public class DocumentsAndEmailsFilterDialogViewModel : DateFilterDialogBaseViewModel
    {
        private List<DocumentType> _documentCategories;
        private DocumentType _selectedDocumentCategory;

        private List<CenterFilterChoice> _centerFilters;
        private CenterFilterChoice _selectedCenterFilter;

        public DocumentsAndEmailsFilterDialogViewModel(IFormatSourceFactory formatSourceFactory, ITranslator translator) : base(formatSourceFactory, translator)
        {
        }

        public override TelemetryEventId TelemetryEventId => TelemetryEventId.OpenDocumentsAndEmailFilters;

        public List<DocumentType> DocumentCategories
        {
            get => _documentCategories;
            set
            {
                SetProperty(ref _documentCategories, value);
                // This runs on every assignment, even when SetProperty sees no change, so
                // reassigning the list resets the selection to the entry with Id 0, or to null if
                // there is none.
                SelectedDocumentCategory = _documentCategories.FirstOrDefault(d => d.Id == 0);
            }
        }

        public DocumentType SelectedDocumentCategory
        {
            get => _selectedDocumentCategory;
            set => SetProperty(ref _selectedDocumentCategory, value);
        }

        public List<CenterFilterChoice> CenterFilters
        {
            get => _centerFilters;
            set
            {
                // Unlike DocumentCategories, the default is reselected only when SetProperty
                // reports that the list changed.
                if (SetProperty(ref _centerFilters, value))
                {
                    SelectedCenterFilter = CenterFilters.FirstOrDefault(x => x.IsDefault);
                }
            }
        }

        public CenterFilterChoice SelectedCenterFilter
        {
            get => _selectedCenterFilter;
            set => SetProperty(ref _selectedCenterFilter, value);
        }

        public override void RemoveFilter(Filter appliedFilter)
        {
            // Chips are matched on display text, and SingleOrDefault throws if more than one chip
            // has that text.
            var foundFilter = Filters.SingleOrDefault(a => a.Value == appliedFilter.Value);

            if (foundFilter == null)
                return;

            Filters.Remove(foundFilter);

            switch (foundFilter.FilterType)
            {
                case nameof(SelectedDocumentCategory):
                    // Resetting to the Id 0 entry gives the same state that GetFilters treats as
                    // no category filter.
                    SelectedDocumentCategory = _documentCategories.FirstOrDefault(d => d.Id == 0);
                    break;
                case nameof(FromDate):
                    FromDate = null;
                    break;
                case nameof(ToDate):
                    ToDate = null;
                    break;
                case nameof(SelectedCenterFilter):
                    SelectedCenterFilter = CenterFilters.FirstOrDefault(x => x.IsDefault);
                    break;
                default:
                    break;
            }
        }

        public override System.Collections.Generic.IEnumerable<Filter> GetFilters()
        {
            Filters.Clear();

            // Id 0 stands for the unfiltered category, so it produces no chip.
            if (_selectedDocumentCategory != null && _selectedDocumentCategory.Id != 0)
            {
                var filter = new Filter()
                {
                    Value = _selectedDocumentCategory.Description,
                    FilterType = nameof(SelectedDocumentCategory)
                };
                Filters.Add(filter);
            }

            // Dates that fail their validation are left out of the chips, though the property
            // keeps its value.
            if (FromDate != null && FromDateValidatable.IsValid)
            {
                var filterFrom = new Filter
                {
                    Value = "From: " + FromDate.Value.ToString(DateTimeFormatSource.GetFormat()),
                    FilterType = nameof(FromDate)
                };
                Filters.Add(filterFrom);
            }

            if (ToDate != null && ToDateValidatable.IsValid)
            {
                var filterTo = new Filter
                {
                    Value = "To: " + ToDate.Value.ToString(DateTimeFormatSource.GetFormat()),
                    FilterType = nameof(ToDate)
                };
                Filters.Add(filterTo);
            }

            // The default choice, which is the current centre once CreateCenterFilters has run,
            // yields no chip, while the all-centres choice does.
            if (_selectedCenterFilter != null && !_selectedCenterFilter.IsDefault)
            {
                var selectedCenter = new Filter
                {
                    Value = _selectedCenterFilter.Description,
                    FilterType = nameof(SelectedCenterFilter)
                };
                Filters.Add(selectedCenter);
            }

            return Filters;
        }

        public void CreateCenterFilters(string currentCenterId)
        {
            // The first choice has a null CenterId, and the second carries the given id and is the
            // default, so assigning this list selects the current centre.
            CenterFilters = new List<CenterFilterChoice>
                {
                    new CenterFilterChoice()
                    {
                        CenterId = null,
                        Description = Translator.Translate("AllCentresLabel"),
                    },
                    new CenterFilterChoice()
                    {
                        CenterId = currentCenterId,
                        Description = Translator.Translate("LblThisCentre"),
                        IsDefault = true
                    },
                };
        }

        protected override async Task ExecuteClearCommand()
        {
            // The backing fields are assigned directly, so SetProperty does not run for these two,
            // unlike for the dates.
            _selectedCenterFilter = CenterFilters.FirstOrDefault(x => x.IsDefault);
            _selectedDocumentCategory = DocumentCategories.FirstOrDefault(d => d.Id == 0);
            FromDate = null;
            ToDate = null;
            await ApplyCommand?.ExecuteAsync();
        }
    }
}
