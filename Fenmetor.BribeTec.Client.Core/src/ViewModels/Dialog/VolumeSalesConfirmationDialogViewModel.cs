/*
 * Holds the total sales and total price as display strings, raising change notifications through
 * SetProperty, plus a submit command that the creator of the dialog assigns.
 */
using Fenmetor.BribeTec.Client.Core.Common;
using Fenmetor.BribeTec.Client.Core.Utils.Commands;
using Fenmetor.BribeTec.Common.TelemetryEvents;

namespace Fenmetor.BribeTec.Client.Core.ViewModels.Dialog
{
    public class VolumeSalesConfirmationDialogViewModel : BaseDialogViewModel
    {
        private string _totalSales;
        private string _totalPrice;
        public VolumeSalesConfirmationDialogViewModel()
        {

        }
        /// <summary>
        /// Nothing in this class assigns or calls SubmitCommand, so it stays null until set from
        /// outside.
        /// </summary>
        public AsyncCommand SubmitCommand { get; set; }
        public string TotalSales
        {
            get => _totalSales;
            set => SetProperty(ref _totalSales, value);
        }
        public string TotalPrice
        {
            get => _totalPrice;
            set => SetProperty(ref _totalPrice, value);
        }
        public override TelemetryEventId TelemetryEventId => TelemetryEventId.DeleteActivityDialogOpen;


    }
}
