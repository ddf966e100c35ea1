/*
 * Extends the common amend-agreement base with product, description and CRM ticket lookups. After
 * the base has copied the navigation parameters, OnNavigatingToAsync reads a "breMetadata"
 * parameter of type T. InitializeAsync then turns its fields into validatable properties and
 * product lists. Product type and variant selections write their names into the ProductType field
 * and refresh the continue command; changes to the busy flag also refresh it. The Fetch methods
 * look up reference values by description and store the matching ids in protected fields for
 * subclasses.
 */
namespace Fenmetor.BribeTec.Client.Core.ViewModels.AmendAgreement
{
    #region using...
    using Fenmetor.BribeTec.Client.Core.Common;
    using Fenmetor.BribeTec.Client.Core.Navigation;
    using Fenmetor.BribeTec.Client.Services;
    using Fenmetor.BribeTec.Client.ViewModels;
    using Fenmetor.BribeTec.Common;
    using Fenmetor.BribeTec.Common.BusinessRuleEngine;
    using Fenmetor.BribeTec.Common.Data.AmendAgreement;
    using Fenmetor.BribeTec.Common.Helpers;
    using Fenmetor.BribeTec.Common.Services;
    using Fenmetor.BribeTec.Common.Services.Configuration;
    using Fenmetor.BribeTec.Common.Telemetry;
    using Fenmetor.BribeTec.Common.TelemetryEvents;
    using Fenmetor.BribeTec.Common.Util.FormatSource;
    using Fenmetor.BribeTec.Diagnostics;
    using Fenmetor.BribeTec.Client.Core.ViewModels.AmendAgreement.BreMetadata;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading.Tasks;
    #endregion

    /// <summary>
    /// T narrows the metadata to the CRM variant, from which InitializeAsync reads the product,
    /// date and description fields and the product lists.
    /// </summary>
    public abstract class AmendAgreementBaseCrmViewModel<T> : AmendAgreementBaseCommonViewModel<T> where T : BreAmendAgreementBaseCrmMetadata
    {
        #region Const/Var

        private ValidatableBreProperty<BreStringFieldProperty, string> _productName;
        private ValidatableBreProperty<BreStringFieldProperty, string> _productType;
        private ValidatableBreProperty<BreStringFieldProperty, string> _description;

        /// <summary>
        /// Lists built from the metadata collections in InitializeAsync and offered as the choices
        /// for the two selections.
        /// </summary>
        private List<ProductType> _productTypes;
        private List<ProductVariantType> _productVariantTypes;

        private ProductType _selectedProductType;
        private ProductVariantType _selectedProductVariantType;

        /// <summary>
        /// Ids resolved by the Fetch methods; null until fetched, and null when the lookup returns
        /// nothing or no description matches.
        /// </summary>
        protected string crmTicketCategory;
        protected string crmTicketSubCategory;
        protected string crmTicketSource;
        protected string crmTicketSubSource;
        #endregion Const/Var

        #region Constructor

        public AmendAgreementBaseCrmViewModel(INavigationService navigationService,
                INavigationStore navigationStore,
                IApiService apiManagerService,
                IToastMessageHelper toastMessageHelper,
                ITranslator translator,
                IConfiguration configuration,
                IBreMetadataFactory breMetadataFactory,
                IFormatSourceFactory formatSourceFactory,
                ITelemetryService telemetryService,
                IDialogService dialogService)
            : base(navigationService, navigationStore, apiManagerService, toastMessageHelper, translator, configuration, 
                  breMetadataFactory, formatSourceFactory, telemetryService, dialogService)
        {
        }
        #endregion Constructor

        #region Properties

        public abstract override TelemetryEventId TelemetryEventId { get; }

        public abstract override TelemetryRootEventId TelemetryRootEventId { get; }

        /// <summary>
        /// Assigned only in InitializeAsync, and it raises no change notification of its own.
        /// </summary>
        public string CurrentProductVariantTypeName { get; private set; }
        public List<ProductType> ProductTypes
        {
            get => _productTypes;
            set => SetProperty(ref _productTypes, value);
        }
        public List<ProductVariantType> ProductVariantTypes
        {
            get => _productVariantTypes;
            set => SetProperty(ref _productVariantTypes, value);
        }
        public ProductType SelectedProductType
        {
            get => _selectedProductType;
            set
            {
                if (SetProperty(ref _selectedProductType, value))
                {
                    // The name is copied into the validatable ProductType field only when both
                    // exist; clearing the selection leaves that field's value unchanged.
                    if (_selectedProductType != null && ProductType != null)
                        ProductType.Value = _selectedProductType.ProductTypeName;
                    ContinueCommand.ChangeCanExecute();
                }
            }
        }

        public ProductVariantType SelectedProductVariantType
        {
            get => _selectedProductVariantType;
            set
            {
                if (SetProperty(ref _selectedProductVariantType, value))
                {
                    // ProductType is dereferenced without a null check here, so it must already be
                    // assigned before a variant is chosen, as InitializeAsync does. The variant
                    // name overwrites any product type name written by SelectedProductType.
                    if (_selectedProductVariantType != null)
                        ProductType.Value = _selectedProductVariantType.ProductVariantName;
                    ContinueCommand.ChangeCanExecute();
                }
            }
        }

        public ValidatableBreProperty<BreStringFieldProperty, string> Description
        {
            get => _description;
            set
            {
                // Same swap as the date fields: the old instance is detached before replacement,
                // so only the current one triggers re-evaluation.
                if (Description != null)
                {
                    Description.IsValidChanged -= ValidatableProperty_IsValidChanged;
                }
                if (SetProperty(ref _description, value))
                {
                    ContinueCommand.ChangeCanExecute();
                }
                if (Description != null)
                {
                    Description.IsValidChanged += ValidatableProperty_IsValidChanged;
                }
            }
        }

        public ValidatableBreProperty<BreStringFieldProperty, string> ProductType
        {
            get => _productType;
            set
            {
                if (ProductType != null)
                {
                    ProductType.IsValidChanged -= ValidatableProperty_IsValidChanged;
                }
                if (SetProperty(ref _productType, value))
                {
                    ContinueCommand.ChangeCanExecute();
                }
                if (ProductType != null)
                {
                    ProductType.IsValidChanged += ValidatableProperty_IsValidChanged;
                }
            }
        }

        public ValidatableBreProperty<BreStringFieldProperty, string> ProductName
        {
            get => _productName;
            set
            {
                if (ProductName != null)
                {
                    ProductName.IsValidChanged -= ValidatableProperty_IsValidChanged;
                }
                if (SetProperty(ref _productName, value))
                {
                    ContinueCommand.ChangeCanExecute();
                }
                if (ProductName != null)
                {
                    ProductName.IsValidChanged += ValidatableProperty_IsValidChanged;
                }
            }
        }

        #endregion Properties

        #region Override
        /// <summary>
        /// Navigations to.
        /// </summary>
        /// <param name="navigationParameters">The navigation parameters.</param>
        public override async Task OnNavigatingToAsync(INavigationParameters navigationParameters)
        {
            // Awaited outside the try so the base has already stored Agreement before
            // InitializeAsync updates it; the base catches its own errors.
            await base.OnNavigatingToAsync(navigationParameters).ConfigureAwait(false);

            try
            {
                // Without this parameter the validatable fields keep their previous values, which
                // may be null.
                if (navigationParameters.TryGetValue("breMetadata", out T breMetadata))
                {
                    await InitializeAsync(breMetadata).ConfigureAwait(false);
                }
            }
            catch (Exception ex)
            {
                // If InitializeAsync fails part-way, for example because ToList receives a null
                // collection, the error is recorded here and the properties assigned before the
                // failure stay set.
                Telemetry.TrackError(ex);
            }
        }

        protected override Task SetIsBusy(bool busy)
        {
            // ContinueCommand is refreshed after the busy flag changes, because CanExecuteContinue
            // reads IsBusy. The continuation may run on a pool thread, so the refresh is posted to
            // the main thread.
            return base.SetIsBusy(busy).ContinueWith((task) =>
            {
                // ContinueWith runs after the base task in any completion state. The returned task
                // completes once the refresh is queued, not once it has run.
                Xamarin.Forms.Device.BeginInvokeOnMainThread(() => ContinueCommand?.ChangeCanExecute());
            });
        }

        #endregion

        #region Virtual

        /// <summary>
        /// Marked async but awaits nothing, so it runs to completion synchronously on the caller's
        /// thread.
        /// </summary>
        protected virtual async Task InitializeAsync(T breMetadata)
        {
            // Skipped when no agreement came in the navigation parameters.
            Agreement?.UpdateFromBusinessRuleEngine(breMetadata.Agreement);
            // ProductType is assigned first because the selection setters write into it.
            ProductType = breMetadata.ProductType.ToValidatableProperty();
            StartDate = breMetadata.StartDate.ToValidatableProperty(ADateTimeFormatSource);
            EndDate = breMetadata.EndDate.ToValidatableProperty(ADateTimeFormatSource);
            Description = breMetadata.Description.ToValidatableProperty();
            CurrentProductVariantTypeName = breMetadata.CurrentProductVariantTypeName;

            ProductName = breMetadata.ProductName.ToValidatableProperty();
            // ToList builds new lists, so adding to or removing from the metadata's collections
            // later does not change these properties.
            ProductTypes = breMetadata.ProductTypes.ToList();
            ProductVariantTypes = breMetadata.ProductVariantTypes.ToList();
        }

        protected async Task FetchCrmTicketCategory(string categoryName)
        {
            // Entries in the named reference group are matched on Description with ordinal,
            // case-sensitive string equality. A null result or no match stores null.
            var crmTicketCategories = await ManagerService.GetReferenceValues("TicketingCategory").ConfigureAwait(false);
            crmTicketCategory = crmTicketCategories?.FirstOrDefault(t => t.Description == categoryName)?.Id;
        }

        protected async Task FetchCrmTicketSubCategory(string subCategoryName)
        {
            var crmTicketSubCategories = await ManagerService.GetReferenceValues("TicketingSubCategory").ConfigureAwait(false);
            // Unlike the other lookups, this takes the last matching entry, so when descriptions
            // are duplicated the later id wins.
            crmTicketSubCategory = crmTicketSubCategories?.LastOrDefault(t => t.Description == subCategoryName)?.Id;
        }

        protected async Task FetchCrmTicketSource(string sourceName)
        {
            var crmTicketSources = await ManagerService.GetReferenceValues("TicketingSource").ConfigureAwait(false);
            // Same first-match lookup as the category, run against the ticketing source group.
            crmTicketSource = crmTicketSources?.FirstOrDefault(t => t.Description == sourceName)?.Id;
        }

        protected async Task FetchCrmTicketSubSource(string subSourceName)
        {
            var crmTicketCategories = await ManagerService.GetReferenceValues("TicketingSubSource").ConfigureAwait(false);
            // Takes the first entry whose description matches and stores its id in the sub-source
            // field.
            crmTicketSubSource = crmTicketCategories?.FirstOrDefault(t => t.Description == subSourceName)?.Id;
        }

        #endregion Virtual
    }
}
