/*
 * Opens the amend-agreement inventory selection page and gives back a task typed to the
 * InventorySelection that page produces. The agreement, contact, product type ids and availability
 * window are packed under string keys, which the receiving view model must read by the same names.
 */
using System;
using System.Threading.Tasks;
using Fenmetor.BribeTec.Client.Core.Extensions;
using Fenmetor.BribeTec.Client.Core.Utils.Navigation;
using Fenmetor.BribeTec.Common;
using Fenmetor.BribeTec.Common.Data;
using Fenmetor.BribeTec.Common.Data.AmendAgreement;
using Fenmetor.BribeTec.Common.Helpers;

namespace Fenmetor.BribeTec.Client.Core.ViewModels.AmendAgreement.SelectInventory
{
    public static class AmendAgreementSelectInventoryNavigationServiceExtensions
    {
        public static Task<InventorySelection> NavigateToInventorySelectionPageAsync(this INavigationService navigationService,
            Agreement agreement,
            Fenmetor.BribeTec.Common.Data.Service.Contact contact,
            int[] productTypesToLoad,
            DateTime availableFrom,
            DateTime availableTo)
        {
            // prepare and execute navigation pack
            var navigationParameters = new AwaitableNavigationParameters<InventorySelection>()
            {
                {"productTypesToLoad", productTypesToLoad},
                {"agreement", agreement},
                {"contact", contact},
                {"availableFrom", availableFrom},
                {"availableTo", availableTo},
            };

            // The returned task comes from the awaitable navigation call itself, so callers await
            // the page's selection rather than the page opening.
            return navigationService.NavigateWithAwaitableResultAsync<AmendAgreementSelectInventoryViewModel, InventorySelection>(navigationParameters, false);
        }
    }
}
