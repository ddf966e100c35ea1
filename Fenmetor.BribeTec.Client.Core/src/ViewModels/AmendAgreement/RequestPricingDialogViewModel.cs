/*
 * Backs a dialog that sends a renewal price email request for an agreement being amended. The
 * constructor stores the injected services, the request object and the amend action, and wires a
 * single async command. When run, that command closes the dialog, copies the user's Comment onto
 * the request, and sends the request's DTO through the API service. It records a telemetry action
 * only when the service reports success.
 */
using System;
using System.Globalization;
using System.Threading.Tasks;
using Fenmetor.BribeTec.Client.Core.Common;
using Fenmetor.BribeTec.Client.Core.Utils.Commands;
using Fenmetor.BribeTec.Common;
using Fenmetor.BribeTec.Common.Data;
using Fenmetor.BribeTec.Common.Data.AmendAgreement;
using Fenmetor.BribeTec.Common.Data.AmendAgreement.Enum;
using Fenmetor.BribeTec.Common.Services;
using Fenmetor.BribeTec.Common.Telemetry;
using Fenmetor.BribeTec.Common.TelemetryEvents;
using Fenmetor.BribeTec.Diagnostics;
using Fenmetor.BribeTec.Diagnostics.Events;

namespace Fenmetor.BribeTec.Client.Core.ViewModels.AmendAgreement
{
    public class RequestPricingDialogViewModel : BaseDialogViewModel
        {
            private readonly INavigationService _navigationService;
            private readonly IApiService _apiManagerService;
            private readonly ITelemetryService _telemetryService;
            private readonly RenewalPriceEmailRequest _request;
            private readonly AmendAgreementAction _agreementAction;

            public RequestPricingDialogViewModel(INavigationService navigationService, IApiService apiManagerService, RenewalPriceEmailRequest request, AmendAgreementAction agreementAction, ITelemetryService telemetryService)
            {
                _navigationService = navigationService;
                _apiManagerService = apiManagerService;
                _telemetryService = telemetryService;
                _request = request;
                _agreementAction = agreementAction;
                Category = CategoryType.Action;

                // The command can run only when a request was supplied, and the command body
                // repeats the same null check.
                RequestPricingCommand = new AsyncCommand(ExecuteRequestPricingCommand, () => _request != null);
            }

            public AsyncCommand RequestPricingCommand { get; }

            /// <summary>
            /// Only Move maps to "move"; every other action value yields "renewal".
            /// </summary>
            public string AgreementAction => _agreementAction == AmendAgreementAction.Move ? "move" : "renewal";
            string _comment;
            public string Comment
            {
                get => _comment;
                set => SetProperty(ref _comment, value);
            }

            public override TelemetryEventId TelemetryEventId => TelemetryEventId.RequestPricingAmendAgreement;

            private async Task ExecuteRequestPricingCommand()
            {
                try
                {
                    if (_request != null)
                    {
                        // The dialog is closed before the API call, so Comment is copied onto the
                        // request after the dialog has been popped.
                        await _navigationService.PopDialog().ConfigureAwait(false);
                        _request.Comment = Comment;
                        var success = await _apiManagerService.SendRenewalPriceEmailRequest(_request.ToDto()).ConfigureAwait(false);
                        // A false result from the service is not reported. The telemetry event
                        // carries the booking id formatted with the invariant culture.
                        if (success)
                            _telemetryService.TrackActionEvent(new RequestPricingAmendAgreementTelemetryAction(_request?.BookingId.ToString(CultureInfo.InvariantCulture)));
                    }
                }
                catch (Exception ex)
                {
                    // Exceptions from closing the dialog, sending the request or tracking the
                    // event are caught here and passed to TrackError instead of propagating out of
                    // the command.
                    Telemetry.TrackError(ex);
                }
            }
        }

}
