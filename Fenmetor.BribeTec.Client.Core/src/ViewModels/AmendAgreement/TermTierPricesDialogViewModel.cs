/*
 * Prepares commission terms for a dialog that shows term tier prices. The constructor sets the
 * category and passes the terms to ResolveCommissionTerms. That method stamps the given currency
 * and decimal count onto every tier of every term, then exposes the terms as an observable
 * collection for binding.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Fenmetor.BribeTec.Client.Core.Common;
using Fenmetor.BribeTec.Common.Data;
using Fenmetor.BribeTec.Common.Data.AmendAgreement;
using Fenmetor.BribeTec.Common.Data.Service;
using Fenmetor.BribeTec.Common.Helpers;
using Fenmetor.BribeTec.Common.TelemetryEvents;
using Fenmetor.BribeTec.Common.Telemetry;
using Fenmetor.BribeTec.Common.Util.FormatSource;
using Fenmetor.BribeTec.Common.BusinessRuleEngine;
using Fenmetor.BribeTec.Common.Services;
using Fenmetor.BribeTec.Common.Services.Configuration;
using Fenmetor.BribeTec.Client.Core.ViewModels.AmendAgreement.BreMetadata;
using Fenmetor.BribeTec.Diagnostics;
using Fenmetor.BribeTec.Common.Data.Validation;
using Fenmetor.BribeTec.Client.Core.Extensions;
using Fenmetor.BribeTec.Client.Core.Utils.Commands;
using Fenmetor.BribeTec.Client.Core.Utils.Navigation;
using Fenmetor.BribeTec.Common;
using Fenmetor.BribeTec.Client.Resources;

namespace Fenmetor.BribeTec.Client.Core.ViewModels.AmendAgreement
{
    /// <summary>
    /// Term tier prices dialog view model.
    /// </summary>
    public class TermTierPricesDialogViewModel : BaseDialogViewModel
    {
        /// <summary>
        /// The field behind CommissionTerms. It is only assigned through the property setter, so
        /// any change notification from SetProperty is raised.
        /// </summary>
        private ObservableCollection<CommissionTerm> _commissionTerms;
        
        /// <inheritdoc />
        public TermTierPricesDialogViewModel(IEnumerable<CommissionTerm> commissionTerms, Currency currency, int numberOfDecimals)
        {
            // The category is set before the terms are resolved, so it is already in place once
            // the collection is published.
            Category = CategoryType.AmendAgreement;
            ResolveCommissionTerms(commissionTerms, currency, numberOfDecimals);
        }

        /// <inheritdoc />
        public override TelemetryEventId TelemetryEventId => TelemetryEventId.ViewTermTierPricesEvent;

        #region Properties

        /// <summary>
        /// Gets or sets the commission terms.
        /// </summary>
        public ObservableCollection<CommissionTerm> CommissionTerms
        {
            get => _commissionTerms;
            set => SetProperty(ref _commissionTerms, value);
        }

        #endregion
        
        /// <summary>
        /// The tiers are updated in place, so the same tier objects the caller passed in end up
        /// carrying the currency and decimal count.
        /// </summary>
        private void ResolveCommissionTerms(IEnumerable<CommissionTerm> commissionTerms, Currency currency, int numberOfDecimals)
        {
            // ToList enumerates the input once, so the loop and the published collection use the
            // same term instances. A null input makes ToList throw ArgumentNullException.
            var terms = commissionTerms.ToList();

            // Resolve currency
            foreach (var term in terms)
            {
                // Terms with no tier collection are skipped but still included in the published
                // list.
                if(term.CommissionTiers == null) continue;
                
                foreach (var tier in term.CommissionTiers.Values)
                {
                    // Every tier of every term receives the same currency and decimal count. For
                    // example, with 2 decimals, each tier gets NumberOfDecimals = 2 whatever it
                    // had before.
                    tier.Currency = currency;
                    tier.NumberOfDecimals = numberOfDecimals;
                }
            }

            // The collection is assigned only after every tier has been updated, so bound views
            // never see tiers that are half-prepared.
            CommissionTerms = terms.ToObservableCollection();

        }
    }
}
