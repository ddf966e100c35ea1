/*
 * Holds the state of a date-picker dialog, a nullable date and a replaceable command, both set
 * through SetProperty so a bound view follows when the opener changes them.
 */
using System;
using Fenmetor.BribeTec.Client.Core.Common;
using Fenmetor.BribeTec.Client.Core.Utils.Commands;
using Fenmetor.BribeTec.Common.TelemetryEvents;

namespace Fenmetor.BribeTec.Client.Core.ViewModels.Dialog
{
    /// <summary>
    /// A calendar under a title; "Done" runs the opener's ContinueCommand, which reads SelectedDate.
    /// </summary>
    public class DatePickerPromptDialogViewModel : BaseDialogViewModel
    {
        private DateTime? _selectedDate;
        private AsyncCommand _continueCommand;

        public override TelemetryEventId TelemetryEventId => TelemetryEventId.DatePicker;

        /// <summary>
        /// Null until the opener or the bound calendar sets a date, so whoever reads it can get
        /// null.
        /// </summary>
        public DateTime? SelectedDate
        {
            get => _selectedDate;
            set => SetProperty(ref _selectedDate, value);
        }

        public AsyncCommand ContinueCommand
        {
            get => _continueCommand;
            set => SetProperty(ref _continueCommand, value);
        }
    }
}
