/*
 * Base for date filter dialogs. It keeps a nullable from-date and to-date, and copies each one
 * into a validatable object; the to-date validatable carries a rule paired with the from-date
 * validatable. Each date setter stores the value, updates its validatable and asks ApplyCommand to
 * re-check whether it can run. ApplyCommand is assigned from outside after construction.
 * Subclasses decide how the dates become filter chips, how a single chip is removed and what Clear
 * does.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Fenmetor.BribeTec.Client.Core.Common;
using Fenmetor.BribeTec.Client.Core.Utils.Commands;
using Fenmetor.BribeTec.Common.Data;
using Fenmetor.BribeTec.Common.Data.Validation;
using Fenmetor.BribeTec.Common.Services;
using Fenmetor.BribeTec.Common.Util.FormatSource;
using Fenmetor.BribeTec.Common.TelemetryEvents;
using System;
using System.Linq;

namespace Fenmetor.BribeTec.Client.Core.ViewModels.Dialog.Date
{
    public abstract class DateFilterDialogBaseViewModel : BaseDialogViewModel
    {

        public DateFilterDialogBaseViewModel(IFormatSourceFactory formatSourceFactory, ITranslator translator)
        {
            Translator = translator;
            DateTimeFormatSource = formatSourceFactory.GetFormatSource<System.DateTime>();
            ClearCommand = new AsyncCommand(ExecuteClearCommand);
            Filters = new List<Filter>();
            // Field initializers run before this body, so both validatables already exist here.
            // The rule captures the current FromDateValidatable instance, so assigning a new
            // object to that property later leaves the rule pointing at the earlier one.
            ToDateValidatable.AddRule(new DatePairValidationRule(FromDateValidatable, '>') { ValidationMessage = translator.Translate("DateCrossValidationMessage") });
        }
        private DateTime? _fromDate;
        private DateTime? _toDate;
        private List<Filter> _filters;
        public DateTime? FromDate
        {
            get => _fromDate;
            set
            {
                SetProperty(ref _fromDate, value);
                FromDateValidatable.Value = value;
                // ApplyCommand may still be null, because it has a public setter and is not
                // created here.
                this.ApplyCommand?.ChangeCanExecute();
            }
        }
        public DateTime? ToDate
        {
            get => _toDate;
            set
            {
                SetProperty(ref _toDate, value);
                ToDateValidatable.Value = value;
                this.ApplyCommand?.ChangeCanExecute();
            }
        }

        /// <summary>
        /// Both validatables start at today and dirty, while _fromDate and _toDate start null. The
        /// two stay apart until a date setter runs.
        /// </summary>
        private ValidatableObject<DateTime?> _toDateValidatable = new ValidatableObject<DateTime?>
        {
            Value = DateTime.Today,
            IsDirty = true
        };
        private ValidatableObject<DateTime?> _fromDateValidatable = new ValidatableObject<DateTime?>
        {
            Value = DateTime.Today,
            IsDirty = true
        };
        public ValidatableObject<DateTime?> FromDateValidatable
        {
            get => _fromDateValidatable;
            set => SetProperty(ref _fromDateValidatable, value);
        }
        public ValidatableObject<DateTime?> ToDateValidatable
        {
            get => _toDateValidatable;
            set => SetProperty(ref _toDateValidatable, value);
        }
        public AsyncCommand ApplyCommand { get; set; }
        public AsyncCommand ClearCommand { get; }
        public List<Filter> Filters
        {
            get => _filters;
            set => SetProperty(ref _filters, value);
        }
        protected IFormatSource DateTimeFormatSource { get; }
        protected ITranslator Translator { get; }
        public abstract override IEnumerable<Filter> GetFilters();

        public abstract void RemoveFilter(Filter appliedFilter);

        /// <summary>
        /// Removes every chip through RemoveFilter, then both dates, since an invalid date gives
        /// no chip.
        /// </summary>
        public override void RemoveFilters()
        {
            // ToList takes a snapshot first. A subclass's GetFilters can return the Filters list
            // itself, and RemoveFilter removes from that same list, so looping over the live list
            // would change it while it is being enumerated.
            GetFilters().ToList().ForEach(RemoveFilter);
            FromDate = null;
            ToDate = null;
        }

        protected abstract Task ExecuteClearCommand();
    }
}
