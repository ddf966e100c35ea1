/*
 * Fills an Autofac ContainerBuilder with the client's services, its two SQLite repositories and
 * their migration services, configuration, navigation descriptors, view models, views and
 * telemetry. Lambdas given to Register run only when a service is resolved. The configuration and
 * the two plugin instances are created while the registrations are made, and the AutoActivate
 * entries run once when the container is built. Most view models are built by hand-written
 * lambdas, so each IApiService argument gets the "Manager" or "LocalStore" registration by name
 * instead of the unnamed default. Views are registered as IView<TViewModel> or
 * IDialogView<TViewModel>, which ties each page type to the view model type it is resolved for.
 */
using Autofac;
using Plugin.DownloadManager;
using Plugin.LatestVersion;
using Plugin.LatestVersion.Abstractions;
using Fenmetor.BribeTec.Diagnostics;
using Fenmetor.BribeTec.Client.Helpers;
using Fenmetor.BribeTec.Client.Resources.Services;
using Fenmetor.BribeTec.Client.Services;
using Fenmetor.BribeTec.Client.Utils;
using Fenmetor.BribeTec.Common.BusinessRuleEngine;
using Fenmetor.BribeTec.Common.Helpers;
using Fenmetor.BribeTec.Common.Services;
using Fenmetor.BribeTec.Common.Telemetry;
using Fenmetor.BribeTec.Common.Util.FormatSource;
using Fenmetor.BribeTec.Common.Services.Configuration;
using Fenmetor.BribeTec.Common;
using Fenmetor.BribeTec.Diagnostics.Providers;
using Fenmetor.BribeTec.Client.Core.Helpers;
using Fenmetor.BribeTec.Client.Core.Navigation;
using Fenmetor.BribeTec.Client.Core.Services;
using Fenmetor.BribeTec.Client.Core.Services.Proton;
using Fenmetor.BribeTec.Client.Core.ViewModels;
using Fenmetor.BribeTec.Client.Core.ViewModels.AddEfile;
using Fenmetor.BribeTec.Client.Core.ViewModels.AddOrEditContact;
using Fenmetor.BribeTec.Client.Core.ViewModels.AmendAgreement;
using Fenmetor.BribeTec.Client.Core.ViewModels.AmendAgreement.NavigationMenuItemDescriptors;
using Fenmetor.BribeTec.Client.Core.ViewModels.AmendAgreement.RequestToEarlyTerminate;
using Fenmetor.BribeTec.Client.Core.ViewModels.AmendAgreement.SelectInventory;
using Fenmetor.BribeTec.Client.Core.ViewModels.AmendAgreement.SelectUser;
using Fenmetor.BribeTec.Client.Core.ViewModels.AmendAgreement.UserConfirmationDialog;
using Fenmetor.BribeTec.Client.Core.ViewModels.Billing;
using Fenmetor.BribeTec.Client.Core.ViewModels.BusinessLounge;
using Fenmetor.BribeTec.Client.Core.ViewModels.CentrePicker;
using Fenmetor.BribeTec.Client.Core.ViewModels.CompanyDetails;
using Fenmetor.BribeTec.Client.Core.ViewModels.Dialog;
using Fenmetor.BribeTec.Client.Core.ViewModels.Dialog.Date;
using Fenmetor.BribeTec.Client.Core.ViewModels.Documents;
using Fenmetor.BribeTec.Client.Core.ViewModels.ExpenseInquiry;
using Fenmetor.BribeTec.Client.Core.ViewModels.GlobalSearch;
using Fenmetor.BribeTec.Client.Core.ViewModels.ItTicketing;
using Fenmetor.BribeTec.Client.Core.ViewModels.ItTicketing.NavigationMenuItemDescriptors;
using Fenmetor.BribeTec.Client.Core.ViewModels.LogTask.Company;
using Fenmetor.BribeTec.Client.Core.ViewModels.LogTask.NavigationItemMenuDescriptors;
using Fenmetor.BribeTec.Client.Core.ViewModels.Navigation.Descriptors;
using Fenmetor.BribeTec.Client.Core.ViewModels.NavigationMenuItemDescriptors;
using Fenmetor.BribeTec.Client.Core.ViewModels.NavigationMenuItemDescriptors.Center;
using Fenmetor.BribeTec.Client.Core.ViewModels.NavigationMenuItemDescriptors.Company;
using Fenmetor.BribeTec.Client.Core.ViewModels.NavigationMenuItemDescriptors.Personal;
using Fenmetor.BribeTec.Client.Core.ViewModels.Settings;
using Fenmetor.BribeTec.Client.Core.ViewModels.Tickets.ViewAllTickets;
using Fenmetor.BribeTec.Client.Navigation;
using Fenmetor.BribeTec.Client.Services.Navigation;
using Fenmetor.BribeTec.Client.Views;
using Fenmetor.BribeTec.Client.Views.AmendAgreement;
using Fenmetor.BribeTec.Client.Views.AmendAgreement.RequestToEarlyTerminate;
using Fenmetor.BribeTec.Client.Views.AmendAgreement.VirtualOfficeCrmJourneys;
using Fenmetor.BribeTec.Client.Views.Billing;
using Fenmetor.BribeTec.Client.Views.BusinessLounge;
using Fenmetor.BribeTec.Client.Views.CentreCalendar;
using Fenmetor.BribeTec.Client.Views.CustomControls;
using Fenmetor.BribeTec.Client.Views.CustomControls.PromptDialog;
using Fenmetor.BribeTec.Client.Views.CustomerPicker;
using Fenmetor.BribeTec.Client.Views.Dialog;
using Fenmetor.BribeTec.Client.Views.Dialog.Date;
using Fenmetor.BribeTec.Client.Views.Documents;
using Fenmetor.BribeTec.Client.Views.ExpenseInquiry;
using Fenmetor.BribeTec.Client.Views.GlobalSearch;
using Fenmetor.BribeTec.Client.Views.ItTicketing;
using Fenmetor.BribeTec.Client.Views.LogTask.Company;
using Fenmetor.BribeTec.Client.Views.Settings;
using Fenmetor.BribeTec.Client.Views.Tickets;
using Fenmetor.BribeTec.Client.ViewModels;
using Fenmetor.BribeTec.Client.ViewModels.Billing;
using Fenmetor.BribeTec.Client.ViewModels.Settings;
using System.Collections.Generic;
using System.Linq;

namespace Fenmetor.BribeTec.Client.AppStart
{
    public partial class AppSetup
    {
        /// <summary>
        /// Only records registrations. Because a lambda runs at resolve time, it may resolve a
        /// service registered further down, such as IConfiguration or the two migration services.
        /// Order still matters when one service has several unnamed registrations: a single resolve
        /// gets the last of them, while a resolve of IEnumerable gets all of them. A wrong resolve
        /// key or a missing registration is reported by Autofac only when the service is resolved,
        /// not at compile time.
        /// </summary>
        protected virtual void RegisterDependencies(ContainerBuilder containerBuilder)
        {
            #region SERVICES

            // One shared ContainerProvider for the whole container. TelemetryService receives this
            // same instance through its constructor lambda further down.
            containerBuilder.RegisterType<ContainerProvider>().As<IContainerProvider>().SingleInstance();
            // Singleton, so every NavigationService built by the INavigationService lambda is
            // handed the same main page provider, even though the navigation services themselves
            // are not shared.
            containerBuilder.RegisterType<MainPageProvider>().As<IMainPageProvider>().SingleInstance();
            // The generic argument makes IDescriptorServiceProvider the service type. ResolveKeyed
            // with a string finds the registration made with Named("Manager"), because a name in
            // Autofac is a string key. No lifetime is set, so each resolve builds a new provider.
            // ExternallyOwned means the container never disposes it.
            containerBuilder.Register<IDescriptorServiceProvider>(
                c => new DescriptorServiceProvider(
                    c.Resolve<INavigationService>(),
                    c.ResolveKeyed<IApiService>("Manager"),
                    c.Resolve<ITranslator>(),
                    c.Resolve<IDialogService>()))
                .ExternallyOwned();

            // user data
            containerBuilder.Register(c => new SqliteRepository("User", c.Resolve<IFileHelper>())).As<ISqliteRepository>().SingleInstance();

            // navigation
            containerBuilder.Register(c => new SqliteRepository("Nav", c.Resolve<IFileHelper>())).Named<ISqliteRepository>("NavigationStore").SingleInstance();

            // Singleton, so the many view models and services that take ITranslator all share one
            // translator instance.
            containerBuilder.RegisterType<Resources.Services.Translator>().As<ITranslator>().SingleInstance();
            // Shared JSON reader. NavigationStore and LocalApiService both receive this single
            // instance.
            containerBuilder.RegisterType<JsonReader>().As<IJsonReader>().SingleInstance();
            // Singleton schedule service. Its only consumer in this method is the Manager lambda.
            containerBuilder.RegisterType<DaysScheduleService>().As<IDaysScheduleService>().SingleInstance();
            // One factory instance. The AutoActivate block below also stores this same instance in
            // the static FormatSourceFactoryProvider.Factory, so static and injected users see one
            // object.
            containerBuilder.RegisterType<FormatSourceFactory>().As<IFormatSourceFactory>().SingleInstance();
            // No lifetime is set, so every resolve of IViewFactory builds a new ViewFactory. That
            // includes one per NavigationService built by the INavigationService lambda.
            containerBuilder.RegisterType<ViewFactory>().As<IViewFactory>();
            containerBuilder.RegisterType<AppVersionHelper>().As<IAppVersionHelper>().SingleInstance();
            // No lifetime is set, so each consumer (Manager, NavigationStore, LocalApiService,
            // several view models) gets its own SettingsService object. Any state held in fields
            // of that object is not shared between them.
            containerBuilder.RegisterType<SettingsService>().As<ISettingsService>();
            // Every descriptor from here on is registered under the same INavigationItemDescriptor
            // service. A resolve of IEnumerable<INavigationItemDescriptor> yields one new instance
            // of each, since none sets a lifetime. A single resolve of the interface returns only
            // the last one registered. RegisterType lets Autofac choose the constructor whose
            // parameters it can resolve the most of.
            containerBuilder.RegisterType<DeveloperSettingsNavigationItemDescriptor>().As<INavigationItemDescriptor>();
            containerBuilder.RegisterType<MyStatusNavigationItemDescriptor>().As<INavigationItemDescriptor>();
            containerBuilder.RegisterType<MyTeamStatusNavigationItemDescriptor>().As<INavigationItemDescriptor>();
            containerBuilder.RegisterType<ViewTimeOffNavigationItemDescriptor>().As<INavigationItemDescriptor>();
            containerBuilder.RegisterType<BookTimeOffNavigationItemDescriptor>().As<INavigationItemDescriptor>();
            containerBuilder.RegisterType<MyActivityNavigationItemDescriptor>().As<INavigationItemDescriptor>();
            containerBuilder.RegisterType<WorldKeyPinNavigationItemDescriptor>().As<INavigationItemDescriptor>();
            containerBuilder.RegisterType<ViewWorldKeyPinNavigationItemDescriptor>().As<INavigationItemDescriptor>();
            containerBuilder.RegisterType<RequestWorldKeyPinNavigationItemDescriptor>().As<INavigationItemDescriptor>();
            containerBuilder.RegisterType<SettingsViewModelNavigationItemDescriptor>().As<INavigationItemDescriptor>();
            containerBuilder.RegisterType<AmendAgreementNavigationItemDescriptor>().As<INavigationItemDescriptor>();
            containerBuilder.RegisterType<AmendUpcomingRenewalPriceNavigationItemDescriptor>().As<INavigationItemDescriptor>();
            containerBuilder.RegisterType<AmendUpcomingRenewalNavigationItemDescriptor>().As<INavigationItemDescriptor>();
            containerBuilder.RegisterType<AmendRecentRenewalNavigationItemDescriptor>().As<INavigationItemDescriptor>();
            containerBuilder.RegisterType<RenewRecentTerminationNavigationItemDescriptor>().As<INavigationItemDescriptor>();
            containerBuilder.RegisterType<MoveWithinThisCenterNavigationItemDescriptor>().As<INavigationItemDescriptor>();
            containerBuilder.RegisterType<MoveToAnotherCenterNavigationItemDescriptor>().As<INavigationItemDescriptor>();
            containerBuilder.RegisterType<ChangeProductNavigationItemDescriptor>().As<INavigationItemDescriptor>();
            containerBuilder.RegisterType<UpgradeDowngradeProductNavigationItemDescriptor>().As<INavigationItemDescriptor>();
            containerBuilder.RegisterType<RequestToEarlyTerminateNavigationItemDescriptor>().As<INavigationItemDescriptor>();
            containerBuilder.RegisterType<RequestFullCancelationNavigationItemDescriptor>().As<INavigationItemDescriptor>();
            containerBuilder.RegisterType<ExpenseInquiryNavigationItemDescriptor>().As<INavigationItemDescriptor>();
            containerBuilder.RegisterType<InformationNavigationItemDescriptor>().As<INavigationItemDescriptor>();
            containerBuilder.RegisterType<ViewPersonalTicketsNavigationItemDescriptor>().As<INavigationItemDescriptor>();
            containerBuilder.RegisterType<ViewCenterTicketsNavigationItemDescriptor>().As<INavigationItemDescriptor>();
            containerBuilder.RegisterType<ApplicationInformationNavigationItemDescriptor>().As<INavigationItemDescriptor>();
            containerBuilder.RegisterType<UserInformationNavigationItemDescriptor>().As<INavigationItemDescriptor>();
            containerBuilder.RegisterType<ViewCompanyTicketsNavigationItemDescriptor>().As<INavigationItemDescriptor>();
            // Plain RegisterType, so any IApiService constructor parameter of this descriptor is
            // filled from the unnamed default registration, not from "Manager".
            containerBuilder.RegisterType<BaseItHelpNavigationItemDescriptor>().As<INavigationItemDescriptor>();
            containerBuilder.RegisterType<PersonalSubmitRequestNavigationItemDescriptor>().As<INavigationItemDescriptor>();
            containerBuilder.RegisterType<ReceiveAVisitorNavigationItemDescriptor>().As<INavigationItemDescriptor>();
            containerBuilder.RegisterType<CustomerItHelpDeskNavigationItemDescriptor>().As<INavigationItemDescriptor>();
            containerBuilder.RegisterType<CenterReportIssueNavigationItemDescriptor>().As<INavigationItemDescriptor>();
            containerBuilder.RegisterType<BusinessLoungeVisitsNavigationItemDescriptor>().As<INavigationItemDescriptor>();
            containerBuilder.RegisterType<VolumeSalesNavigationItemDescriptor>().As<INavigationItemDescriptor>();
            containerBuilder.RegisterType<PersonalReportIssueNavigationItemDescriptor>().As<INavigationItemDescriptor>();
            containerBuilder.RegisterType<UpcomingBillingNavigationItemDescriptor>().As<INavigationItemDescriptor>();
            containerBuilder.RegisterType<AddServiceOrProductNavigationItemDescriptor>().As<INavigationItemDescriptor>();
            containerBuilder.RegisterType<CenterItHelpDeskNavigationItemDescriptor>().As<INavigationItemDescriptor>();
            containerBuilder.RegisterType<CenterReportIssueNavigationItemDescriptor>().As<INavigationItemDescriptor>();
            containerBuilder.RegisterType<CenterSubmitRequestNavigationItemDescriptor>().As<INavigationItemDescriptor>();
            containerBuilder.RegisterType<PersonalItHelpDeskNavigationItemDescriptor>().As<INavigationItemDescriptor>();
            containerBuilder.RegisterType<PreviousBillingNavigationItemDescriptor>().As<INavigationItemDescriptor>();
            containerBuilder.RegisterType<DocumentsAndEmailsNavigationItemDescriptor>().As<INavigationItemDescriptor>();
            containerBuilder.RegisterType<CompanyReportIssueNavigationItemDescriptor>().As<INavigationItemDescriptor>();
            containerBuilder.RegisterType<CompanySubmitRequestNavigationItemDescriptor>().As<INavigationItemDescriptor>();
            containerBuilder.RegisterType<CompanyDetailsNavigationItemDescriptor>().As<INavigationItemDescriptor>();
            containerBuilder.RegisterType<ContactsNavigationItemDescriptor>().As<INavigationItemDescriptor>();
            containerBuilder.RegisterType<MeetingRoomDayOfficeNavigationItemDescriptor>().As<INavigationItemDescriptor>();
            // Built by a lambda rather than RegisterType so that its IApiService argument is the
            // named "Manager" service. Unlike the DescriptorServiceProvider lambda, it also passes
            // ITelemetryService as a fifth argument.
            containerBuilder.Register<TimeAttendanceNavigationItemDescriptor>(c => new TimeAttendanceNavigationItemDescriptor(
                c.Resolve<INavigationService>(),
                c.ResolveKeyed<IApiService>("Manager"),
                c.Resolve<ITranslator>(),
                c.Resolve<IDialogService>(),
                c.Resolve<ITelemetryService>())).As<INavigationItemDescriptor>();
            // Launch descriptors like this one are built with constructor injection. Their
            // dependencies come from whatever default registrations exist for their parameter
            // types.
            containerBuilder.RegisterType<EmailLaunchNavigationItemDescriptor>().As<INavigationItemDescriptor>();
            containerBuilder.RegisterType<ImportantDocumentsNavigationItemDescriptor>().As<INavigationItemDescriptor>();
            containerBuilder.RegisterType<InventoryCalendarNavigationItemDescriptor>().As<INavigationItemDescriptor>();
            containerBuilder.RegisterType<MeetingRoomCalendarNavigationItemDescriptor>().As<INavigationItemDescriptor>();
            containerBuilder.RegisterType<AccessSystemLaunchNavigationItemDescriptor>().As<INavigationItemDescriptor>();
            containerBuilder.RegisterType<TrainingLaunchNavigationItemDescriptor>().As<INavigationItemDescriptor>();
            containerBuilder.RegisterType<LogTaskCompanyNavigationItemDescriptor>().As<INavigationItemDescriptor>();
            containerBuilder.RegisterType<LogTaskCenterNavigationItemDescriptor>().As<INavigationItemDescriptor>();
            containerBuilder.RegisterType<ManageInventoryNavigationItemDescriptor>().As<INavigationItemDescriptor>();
            containerBuilder.RegisterType<PaymentAllocationNavigationItemDescriptor>().As<INavigationItemDescriptor>();
            containerBuilder.RegisterType<RequestRetainerTransferNavigationItemDescriptor>().As<INavigationItemDescriptor>();
            containerBuilder.RegisterType<BookingCorrectionNavigationItemDescriptor>().As<INavigationItemDescriptor>();
            containerBuilder.RegisterType<NumberOfOccupantsNavigationItemDescriptor>().As<INavigationItemDescriptor>();
            containerBuilder.RegisterType<SetUpTaxExemptionsNavigationItemDescriptor>().As<INavigationItemDescriptor>();
            // Resolve<IApiService>() with no key returns the last unnamed IApiService
            // registration. In this method that is the LocalApiService, which is registered after
            // RemoteApiService. So this descriptor does not receive the "Manager" instance.
            containerBuilder.Register(c => new SaltoLockNavigationItemDescriptor(
                    c.Resolve<INavigationService>(),
                    c.Resolve<IApiService>(),
                    c.Resolve<ITranslator>(),
                    c.Resolve<IDialogService>())).
                As<INavigationItemDescriptor>();


            // set FormatSourceFactoryProvider to IFormatSourceFactory
            containerBuilder.Register(c =>
            {
                // This assignment runs only when the container is built, because of AutoActivate.
                // Before then the static property has not been set by this code. The value is the
                // same singleton that is registered as IFormatSourceFactory.
                FormatSourceFactoryProvider.Factory = c.Resolve<IFormatSourceFactory>();
                // The returned true only gives the lambda a result type, so the registration is a
                // component of type bool. AutoActivate on the next line makes Autofac run the
                // lambda once, at container build, for its side effect.
                return true;
            }).AutoActivate();

            // Singleton with the "Manager" API. PreviousInvoicesDetailsViewModel and
            // PreviousInvoicesCreditViewModel therefore share one credit request service.
            containerBuilder.Register(c => new CreditRequestService(
                c.ResolveKeyed<IApiService>("Manager"))).As<ICreditRequestService>().SingleInstance();

            #endregion SERVICES

            #region USER SERVICES

            // Singleton store built from the repository named "NavigationStore" (the "Nav"
            // database) and the migrations keyed "NavStoreMigrations". That migration service
            // wraps the same singleton "Nav" repository, so store and migrations work on one
            // repository object. The key strings here must match the Named calls exactly.
            containerBuilder.Register(c => new NavigationStore(
                    c.ResolveKeyed<ISqliteRepository>("NavigationStore"),
                    c.ResolveKeyed<IDbMigrationsService>("NavStoreMigrations"),
                    c.Resolve<IJsonReader>(),
                    c.Resolve<ISettingsService>(),
                    c.Resolve<IAppVersionHelper>())).
                As<INavigationStore>().
                SingleInstance();

            // Gets the unnamed ISqliteRepository, the "User" database. LocalApiService and the
            // "UserDbMigrations" service receive that same singleton repository.
            containerBuilder.Register(c => new AccountStore(c.Resolve<ISqliteRepository>())).As<IAccountStore>().SingleInstance();
            // Billing metadata, Bre metadata, volume sales, permissions and authorization below
            // are all singletons. Every view model that takes one of them shares that one
            // instance.
            containerBuilder.RegisterType<BilingMetadataService>().As<IBilingMetadataService>().SingleInstance();
            containerBuilder.RegisterType<MetadataService>().As<IMetadataService>().SingleInstance();
            // Singleton factory shared by the amend-agreement, inventory, payment, occupant, tax
            // and company view models that take IBreMetadataFactory.
            containerBuilder.RegisterType<BreMetadataFactory>().As<IBreMetadataFactory>().SingleInstance();
            containerBuilder.RegisterType<VolumeSalesService>().As<IVolumeSalesService>().SingleInstance();
            containerBuilder.RegisterType<PermissionsService>().As<IPermissionsService>().SingleInstance();
            containerBuilder.RegisterType<CultureInfo>().As<ICultureInfo>().SingleInstance();
            // Registered as its own singleton. CategoryListViewModel and DeviceTypePickerViewModel
            // are not given this one: they get the "Manager" service cast to IAuthorizationService
            // instead.
            containerBuilder.RegisterType<AuthorizationService>().As<IAuthorizationService>().SingleInstance();
            // No lifetime, so each centre picker view model that resolves IGeolocator gets a
            // separate Geolocator.
            containerBuilder.RegisterType<Geolocator>().As<IGeolocator>();
            // CrossDownloadManager.Current is read now, during registration, and registered as an
            // instance. Every resolve of IDownloadManager returns that same object.
            containerBuilder.RegisterInstance(CrossDownloadManager.Current).As<Plugin.DownloadManager.Abstractions.IDownloadManager>();
            // Also read at registration time. StartupViewModel receives this instance as
            // ILatestVersion.
            containerBuilder.RegisterInstance(CrossLatestVersion.Current).As<Plugin.LatestVersion.Abstractions.ILatestVersion>();
            // The MIME and EML helpers have no lifetime, so a new helper is built per resolve.
            // DocumentDetailsViewModel takes the EML helper.
            containerBuilder.RegisterType<MimeMessageHelper>().As<IMimeMessageHelper>();
            containerBuilder.RegisterType<EmlFileHelper>().As<IEmlFileHelper>();
            // No lifetime, so each view model or provider that takes IDialogService is given its
            // own DialogService object.
            containerBuilder.RegisterType<DialogService>().As<IDialogService>();
            // A view type registered as IPromptDialog. Each NavigationService built by the
            // INavigationService lambda receives a new one.
            containerBuilder.RegisterType<PromptDialogView>().As<IPromptDialog>();
            // The unkeyed IApiService here resolves to the last unnamed IApiService registration,
            // the LocalApiService, not to the "Manager" service. A new ApiFactory is built per
            // resolve.
            containerBuilder.Register(c => new ApiFactory(
                c.Resolve<IConfiguration>(),
                c.Resolve<IApiService>())).
                As<IApiFactory>();
            // Singletons. DeviceTypeService is shared with Manager, StartupViewModel and
            // DeviceTypePickerViewModel. DeviceHelper is shared with NavigationService and the
            // ticket list, document and inventory view models.
            containerBuilder.RegisterType<DeviceTypeService>().As<IDeviceTypeService>().SingleInstance();
            containerBuilder.RegisterType<DeviceHelper>().As<IDeviceHelper>().SingleInstance();

            // SingleInstance plus AutoActivate means this service is built once, when the
            // container is built. At that point it resolves every registered ITelemetryProvider
            // and the DeviceInfoReader singleton. All ITelemetryService consumers then share that
            // instance.
            containerBuilder.Register(c => new TelemetryService(
                    c.Resolve<IEnumerable<ITelemetryProvider>>(),
                    c.Resolve<IContainerProvider>(),
                    c.Resolve<IAppVersionHelper>(),
                    c.Resolve<IDeviceInfoReader>())).
                As<ITelemetryService>().
                SingleInstance()
                .AutoActivate();

            // No lifetime. BookTimeOffViewModel receives a new AppResourcesService each time it is
            // built.
            containerBuilder.RegisterType<AppResourcesService>().As<IAppResourcesService>();

            // Each INavigationService resolve builds a new NavigationService and wraps it in a
            // MonitoredNavigationService. The inner NavigationService is not registered, so it can
            // only be reached through the wrapper. View models do not share a navigation service
            // object, but each one holds the same main page provider, NavigationStore and
            // telemetry singletons.
            containerBuilder.Register(c => new MonitoredNavigationService(
                    new NavigationService(
                        c.Resolve<IMainPageProvider>(),
                        c.Resolve<INavigationStore>(),
                        c.Resolve<IViewFactory>(),
                        c.Resolve<IConfiguration>(),
                        c.Resolve<IPromptDialog>(),
                        c.Resolve<IDeviceHelper>(),
                        c.Resolve<ITelemetryService>())))
                .As<INavigationService>();

            // New per resolve, wrapping the shared "Manager" singleton. The amend-renewal,
            // termination and move-within-centre view models take it.
            containerBuilder.Register(c => new UsersService(c.ResolveKeyed<IApiService>("Manager"))).As<IUsersService>();
            containerBuilder.RegisterType<RestService>().As<IRestService>();
            // GlobalSearchService is exposed only as IGlobalHelpService. That is the type
            // GlobalSearchViewModel and GlobalSearchResultViewModel resolve.
            containerBuilder.RegisterType<GlobalSearchService>().As<IGlobalHelpService>();
            containerBuilder.RegisterType<FileService>().As<IFileService>();
            containerBuilder.RegisterType<AppVersionHelper>().As<IAppVersionHelper>().SingleInstance();
            // Singleton reader. TelemetryService resolves it while it is built at container build.
            containerBuilder.RegisterType<DeviceInfoReader>().As<IDeviceInfoReader>().SingleInstance();
            // Singleton, so BookTimeOffViewModel and BookTimeOffPartialDaysViewModel work against
            // one time-off service instance.
            containerBuilder.RegisterType<TimeOffService>().As<ITimeOffService>().SingleInstance();
            // Singleton built with the "Manager" API. Every ticketing workflow view model below
            // (selection, workflow, confirmation, description) shares it.
            containerBuilder.Register(c => new ItTicketingService(c.ResolveKeyed<IApiService>("Manager"), c.Resolve<ITranslator>()))
                .As<IItTicketingService>().SingleInstance();
            // Registered both under the name "RemoteStore" and as the unnamed IApiService, with
            // one shared instance behind both. The unnamed registration places it in the
            // IEnumerable<IApiService> that Manager receives.
            containerBuilder.RegisterType<RemoteApiService>().Named<IApiService>("RemoteStore").As<IApiService>().SingleInstance();
            // Uses the "User" repository and the "UserDbMigrations" service, which wraps that same
            // repository. It is named "LocalStore" and is also an unnamed IApiService. Being
            // registered after RemoteApiService, it is the one a plain Resolve<IApiService>()
            // returns.
            containerBuilder.Register(c => new LocalApiService(
                c.Resolve<ISqliteRepository>(),
                c.Resolve<INavigationStore>(),
                c.Resolve<ISettingsService>(),
                c.ResolveKeyed<IDbMigrationsService>("UserDbMigrations"),
                c.Resolve<IJsonReader>())).
                Named<IApiService>("LocalStore").
                As<IApiService>().
                SingleInstance();
            // Singleton links service. No registration in this method takes it as a lambda
            // argument, so it is injected wherever a constructor asks for it.
            containerBuilder.RegisterType<AppLinksService>().As<IAppLinksService>().SingleInstance();
            // Registered only under the name "Manager", not as an unnamed IApiService. So the
            // IEnumerable<IApiService> it receives holds RemoteApiService and LocalApiService but
            // not Manager itself. If it were in that collection, building Manager would need
            // Manager, and Autofac would fail with a circular dependency. As a singleton, every
            // "Manager" resolve returns this one object.
            containerBuilder.Register(c => new Manager(c.Resolve<IEnumerable<IApiService>>(),
                c.Resolve<ISettingsService>(),
                c.Resolve<IAuthorizationService>(),
                c.Resolve<IToastMessageHelper>(),
                c.Resolve<IRestService>(),
                c.Resolve<INavigationStore>(),
                c.Resolve<IFormatSourceFactory>(),
                c.Resolve<IDeviceTypeService>(),
                c.Resolve<IUserActivityTracker>(),
                c.Resolve<IDaysScheduleService>(),
                c.Resolve<IConfiguration>(),
                c.Resolve<ITranslator>(),
                c.Resolve<ITelemetryService>())).
                Named<IApiService>("Manager").
                SingleInstance();
            // Bundles the seven services many view model lambdas pass one by one, in the same
            // order UserSettingsViewModel takes them. HomePageViewModel is built from this bundle.
            // No lifetime, so each resolve builds a new provider holding new navigation and dialog
            // services. ExternallyOwned keeps the container from disposing it.
            containerBuilder.Register<IBaseServiceProvider>(c => new BaseServiceProvider(
                c.Resolve<INavigationService>(),
                c.Resolve<INavigationStore>(),
                c.ResolveKeyed<IApiService>("Manager"),
                c.Resolve<IToastMessageHelper>(),
                c.Resolve<ITranslator>(),
                c.Resolve<ITelemetryService>(),
                c.Resolve<IDialogService>())).
                ExternallyOwned();

            // Pairs the status bar color helper with a new INavigationService instance on every
            // resolve.
            containerBuilder.Register<IBaseViewServiceProvider>(c => new BaseViewServiceProvider(
                c.Resolve<IStatusBarColorHelper>(), c.Resolve<INavigationService>())).ExternallyOwned();


            #endregion USER SERVICES

            #region DB MIGRATION SERVICES
            // Uses the unnamed "User" repository, the same singleton that LocalApiService and
            // AccountStore hold. No lifetime is set, but the singleton LocalApiService resolves it
            // only once, when it is first built.
            containerBuilder.Register(
                c => new DbMigrationsService(
                    c.Resolve<ISqliteRepository>(),
                    c.Resolve<IAppVersionHelper>())).
                Named<IDbMigrationsService>("UserDbMigrations");

            // Wraps the "Nav" repository named "NavigationStore". It is keyed
            // "NavStoreMigrations", which is the key the NavigationStore lambda asks for.
            containerBuilder.Register(
                c => new NavigationDbMigrationsService(
                    c.ResolveKeyed<ISqliteRepository>("NavigationStore"),
                    c.Resolve<IAppVersionHelper>())).
                Named<IDbMigrationsService>("NavStoreMigrations");

            #endregion DB MIGRATION SERVICES

            #region CONFIGURATIONS

            // CreateConfigurations runs here, while the registrations are being made, not lazily.
            // Anything it throws surfaces from RegisterDependencies itself.
            var config = CreateConfigurations();
            // RegisterInstance hands back this one object for every IConfiguration resolve,
            // including the ones made inside Manager, NavigationService and the view model
            // lambdas.
            containerBuilder.RegisterInstance(config).As<IConfiguration>();

            #endregion CONFIGURATIONS

            #region VIEWMODEL
            // RegisterType without As registers the view model as its own concrete type. Autofac
            // fills its constructor from default registrations, so an IApiService parameter gets
            // the LocalApiService default, not "Manager". ExternallyOwned here and below means the
            // container never disposes the instance; the code that resolves it owns it.
            containerBuilder.RegisterType<AboutViewModel>().ExternallyOwned();
            containerBuilder.RegisterType<CategoryViewModel>().ExternallyOwned();
            // NavigationItemViewModel and TimeAttendanceNavigationItemViewModel are separate
            // services. Both are later paired with the same NavigationItemView type.
            containerBuilder.RegisterType<NavigationItemViewModel>().ExternallyOwned();
            containerBuilder.RegisterType<TimeAttendanceNavigationItemViewModel>().ExternallyOwned();
            containerBuilder.RegisterType<SettingsViewModel>().ExternallyOwned();
            containerBuilder.RegisterType<AddContactViewModel>().ExternallyOwned();
            containerBuilder.RegisterType<EditContactViewModel>().ExternallyOwned();
            containerBuilder.RegisterType<InventoryCalendarViewModel>().ExternallyOwned();
            containerBuilder.RegisterType<HomePageViewModel>().ExternallyOwned();
            containerBuilder.RegisterType<PreviewAgreementViewModel>().ExternallyOwned();
            // Passes exactly the seven services that the BaseServiceProvider bundle holds, in the
            // same order, but as separate arguments.
            containerBuilder.Register(
                c => new UserSettingsViewModel(
                    c.Resolve<INavigationService>(),
                    c.Resolve<INavigationStore>(),
                    c.ResolveKeyed<IApiService>("Manager"),
                    c.Resolve<IToastMessageHelper>(),
                    c.Resolve<ITranslator>(),
                    c.Resolve<ITelemetryService>(),
                    c.Resolve<IDialogService>())).
                ExternallyOwned();
            // Same shape as UserSettingsViewModel except that ISettingsService takes the
            // translator's place. Arguments are positional, and a swap between parameters of
            // different types would not compile.
            containerBuilder.Register(
                c => new DeveloperSettingsPageViewModel(
                    c.Resolve<INavigationService>(),
                    c.Resolve<INavigationStore>(),
                    c.ResolveKeyed<IApiService>("Manager"),
                    c.Resolve<IToastMessageHelper>(),
                    c.Resolve<ISettingsService>(),
                    c.Resolve<ITelemetryService>(),
                    c.Resolve<IDialogService>())).
                ExternallyOwned();
            // ResolveNamed is the string-keyed form of ResolveKeyed, so the two lookups behave the
            // same. Here "Manager" comes before "LocalStore". Both are IApiService, so swapping
            // them would still compile and would pass the wrong store silently.
            containerBuilder.Register(c => new StartupViewModel(
                c.Resolve<INavigationService>(),
                c.Resolve<INavigationStore>(),
                c.ResolveNamed<IApiService>("Manager"),
                c.ResolveNamed<IApiService>("LocalStore"),
                c.Resolve<ISettingsService>(),
                c.Resolve<IDialogService>(),
                c.Resolve<ILocalize>(),
                c.Resolve<IDeviceTypeService>(),
                c.Resolve<IAppVersionHelper>(),
                c.Resolve<ITranslator>(),
                c.Resolve<ICloseApplication>(),
                c.Resolve<IConfiguration>(),
                c.Resolve<ILatestVersion>(),
                c.Resolve<IDeviceHelper>(),
                c.Resolve<ITelemetryService>())).
                ExternallyOwned();

            // The as cast yields null instead of throwing if the "Manager" object does not
            // implement IAuthorizationService. The separately registered AuthorizationService
            // singleton is not used for this argument.
            containerBuilder.Register(c => new CategoryListViewModel(
                c.ResolveKeyed<IApiService>("Manager") as IAuthorizationService,
                c.Resolve<IDialogService>(),
                c.Resolve<INavigationService>(),
                c.Resolve<INavigationStore>(),
                c.Resolve<ISettingsService>(),
                c.Resolve<IToastMessageHelper>(),
                c.Resolve<ITranslator>(),
                c.Resolve<ITelemetryService>())).
                ExternallyOwned();

            // This constructor takes "LocalStore" before "Manager", the reverse of
            // StartupViewModel. Because both arguments are IApiService, only the constructor's own
            // parameter order says which is which.
            containerBuilder.Register(c => new MyStatusViewModel(
                c.Resolve<INavigationService>(),
                c.Resolve<INavigationStore>(),
                c.ResolveKeyed<IApiService>("LocalStore"),
                c.ResolveKeyed<IApiService>("Manager"),
                c.Resolve<IToastMessageHelper>(),
                c.Resolve<ITelemetryService>(),
                c.Resolve<IDialogService>())).
                ExternallyOwned();

            // Gets a new Geolocator and the shared PermissionsService. Its argument order differs
            // from CentrePickerViewModel, which takes IDialogService near the end instead of
            // fourth.
            containerBuilder.Register(c => new MyStatusCenterPickerViewModel(
                c.Resolve<INavigationService>(),
                c.Resolve<INavigationStore>(),
                c.ResolveKeyed<IApiService>("Manager"),
                c.Resolve<IDialogService>(),
                c.Resolve<IGeolocator>(),
                c.Resolve<IToastMessageHelper>(),
                c.Resolve<IConfiguration>(),
                c.Resolve<ISettingsService>(),
                c.Resolve<ITranslator>(),
                c.Resolve<ITelemetryService>(),
                c.Resolve<IPermissionsService>())).
                ExternallyOwned();

            // Unlike its neighbours this registration has no ExternallyOwned. If the instance
            // implements IDisposable, Autofac tracks it and disposes it with the lifetime scope
            // that resolved it.
            containerBuilder.Register(c => new MyActivityViewModel(
                c.Resolve<INavigationService>(),
                c.Resolve<INavigationStore>(),
                c.ResolveKeyed<IApiService>("Manager"),
                c.Resolve<IToastMessageHelper>(),
                c.Resolve<ITranslator>(),
                c.Resolve<ITelemetryService>(),
                c.Resolve<IDialogService>()));

            // "LocalStore" is passed before "Manager", as in MyStatusViewModel. Both have the same
            // type, so the compiler does not check their positions.
            containerBuilder.Register(c => new TeamStatusViewModel(
                c.Resolve<INavigationService>(),
                c.Resolve<INavigationStore>(),
                c.ResolveKeyed<IApiService>("LocalStore"),
                c.ResolveKeyed<IApiService>("Manager"),
                c.Resolve<IToastMessageHelper>(),
                c.Resolve<ITranslator>(),
                c.Resolve<ITelemetryService>(),
                c.Resolve<IDialogService>())).
                ExternallyOwned();
            // Same dependencies as MyStatusCenterPickerViewModel plus IDialogService as the tenth
            // argument. Each resolve gets its own Geolocator.
            containerBuilder.Register(c => new CentrePickerViewModel(
                c.Resolve<INavigationService>(),
                c.Resolve<INavigationStore>(),
                c.ResolveKeyed<IApiService>("Manager"),
                c.Resolve<IGeolocator>(),
                c.Resolve<IToastMessageHelper>(),
                c.Resolve<IConfiguration>(),
                c.Resolve<ISettingsService>(),
                c.Resolve<ITranslator>(),
                c.Resolve<ITelemetryService>(),
                c.Resolve<IDialogService>(),
                c.Resolve<IPermissionsService>())).
                ExternallyOwned();
            // Shares the TimeOffService singleton with BookTimeOffPartialDaysViewModel. It also
            // takes ICultureInfo and a new AppResourcesService.
            containerBuilder.Register(c => new BookTimeOffViewModel(
                c.Resolve<INavigationService>(),
                c.Resolve<INavigationStore>(),
                c.ResolveKeyed<IApiService>("Manager"),
                c.Resolve<ITimeOffService>(),
                c.Resolve<IDialogService>(),
                c.Resolve<IToastMessageHelper>(),
                c.Resolve<ICultureInfo>(),
                c.Resolve<IAppResourcesService>(),
                c.Resolve<IFormatSourceFactory>(),
                c.Resolve<ITranslator>(),
                c.Resolve<ITelemetryService>()))
                .ExternallyOwned();
            // Another view model taking "LocalStore" then "Manager". It reads IConfiguration, the
            // instance created by CreateConfigurations.
            containerBuilder.Register(c => new ViewTimeOffViewModel(
                c.Resolve<INavigationService>(),
                c.Resolve<INavigationStore>(),
                c.ResolveKeyed<IApiService>("LocalStore"),
                c.ResolveKeyed<IApiService>("Manager"),
                c.Resolve<IToastMessageHelper>(),
                c.Resolve<ITranslator>(),
                c.Resolve<IConfiguration>(),
                c.Resolve<ITelemetryService>(),
                c.Resolve<IDialogService>())).
                ExternallyOwned();
            // Here ITimeOffService comes before "Manager", the reverse of BookTimeOffViewModel.
            // The compiler catches a swap only because the two types differ.
            containerBuilder.Register(c => new BookTimeOffPartialDaysViewModel(
                c.Resolve<INavigationService>(),
                c.Resolve<INavigationStore>(),
                c.Resolve<ITimeOffService>(),
                c.ResolveKeyed<IApiService>("Manager"),
                c.Resolve<IDialogService>(),
                c.Resolve<IToastMessageHelper>(),
                c.Resolve<IFormatSourceFactory>(),
                c.Resolve<ITranslator>(),
                c.Resolve<ITelemetryService>()))
                .ExternallyOwned();

            // Takes the shared billing metadata singleton as its last argument, after the
            // translator and telemetry.
            containerBuilder.Register(c => new CustomerPickerViewModel(
                c.Resolve<INavigationService>(),
                c.Resolve<INavigationStore>(),
                c.ResolveKeyed<IApiService>("Manager"),
                c.Resolve<IToastMessageHelper>(),
                c.Resolve<IDialogService>(),
                c.Resolve<ISettingsService>(),
                c.Resolve<ITranslator>(),
                c.Resolve<ITelemetryService>(),
                c.Resolve<IBilingMetadataService>())).
                ExternallyOwned();

            // Opens the ticketing flow. It, WorkflowViewModel, ConfirmationViewModel and
            // TicketDescriptionViewModel all receive the same ItTicketingService singleton.
            containerBuilder.Register(c => new WorkflowSelectionViewModel(
                c.Resolve<INavigationService>(),
                c.Resolve<INavigationStore>(),
                c.ResolveKeyed<IApiService>("Manager"),
                c.Resolve<IToastMessageHelper>(),
                c.Resolve<IItTicketingService>(),
                c.Resolve<ITranslator>(),
                c.Resolve<ITelemetryService>(),
                c.Resolve<IDialogService>())).
                ExternallyOwned();

            // Same ticketing singleton as the selection step. IConfiguration comes last in this
            // constructor.
            containerBuilder.Register(c => new WorkflowViewModel(
                c.Resolve<INavigationService>(),
                c.Resolve<INavigationStore>(),
                c.ResolveKeyed<IApiService>("Manager"),
                c.Resolve<IToastMessageHelper>(),
                c.Resolve<ITranslator>(),
                c.Resolve<IDialogService>(),
                c.Resolve<IItTicketingService>(),
                c.Resolve<ITelemetryService>(),
                c.Resolve<IConfiguration>())).
                ExternallyOwned();

            // The ticketing confirmation step. It also reads IConfiguration.
            containerBuilder.Register(c => new ConfirmationViewModel(
                c.Resolve<INavigationService>(),
                c.Resolve<INavigationStore>(),
                c.ResolveKeyed<IApiService>("Manager"),
                c.Resolve<IToastMessageHelper>(),
                c.Resolve<IItTicketingService>(),
                c.Resolve<IDialogService>(),
                c.Resolve<IConfiguration>(),
                c.Resolve<ITranslator>(),
                c.Resolve<ITelemetryService>())).
                ExternallyOwned();

            // Uses only the common set of seven services, in the same order as the
            // BaseServiceProvider bundle.
            containerBuilder.Register(c => new ConfirmationMessageViewModel(
                c.Resolve<INavigationService>(),
                c.Resolve<INavigationStore>(),
                c.ResolveKeyed<IApiService>("Manager"),
                c.Resolve<IToastMessageHelper>(),
                c.Resolve<ITranslator>(),
                c.Resolve<ITelemetryService>(),
                c.Resolve<IDialogService>())).
                ExternallyOwned();

            // The description step in the ticketing flow, sharing the ItTicketingService
            // singleton.
            containerBuilder.Register(c => new TicketDescriptionViewModel(
                c.Resolve<INavigationService>(),
                c.Resolve<INavigationStore>(),
                c.ResolveKeyed<IApiService>("Manager"),
                c.Resolve<IToastMessageHelper>(),
                c.Resolve<IItTicketingService>(),
                c.Resolve<ITranslator>(),
                c.Resolve<ITelemetryService>(),
                c.Resolve<IDialogService>())).
                ExternallyOwned();

            // Shares the VolumeSalesService singleton with VolumeSalesViewModel and
            // VolumeSalesReviewViewModel, so the three see one volume sales object.
            containerBuilder.Register(c => new SelectBillingItemViewModel(
                c.Resolve<INavigationService>(),
                c.Resolve<INavigationStore>(),
                c.ResolveKeyed<IApiService>("Manager"),
                c.Resolve<IToastMessageHelper>(),
                c.Resolve<IBilingMetadataService>(),
                c.Resolve<IDialogService>(),
                c.Resolve<ITranslator>(),
                c.Resolve<ITelemetryService>(),
                c.Resolve<IVolumeSalesService>())).
                ExternallyOwned();

            // In this constructor the translator comes before "Manager", unlike most lambdas here,
            // where "Manager" is third.
            containerBuilder.Register(c => new OneOffBillingViewModel(
                c.Resolve<INavigationService>(),
                c.Resolve<INavigationStore>(),
                c.Resolve<ITranslator>(),
                c.ResolveKeyed<IApiService>("Manager"),
                c.Resolve<IBilingMetadataService>(),
                c.Resolve<IDialogService>(),
                c.Resolve<IConfiguration>(),
                c.Resolve<IFormatSourceFactory>(),
                c.Resolve<ITelemetryService>())).
                ExternallyOwned();

            // Same leading order as OneOffBillingViewModel, plus the shared VolumeSalesService as
            // the last argument.
            containerBuilder.Register(c => new VolumeSalesViewModel(
                c.Resolve<INavigationService>(),
                c.Resolve<INavigationStore>(),
                c.Resolve<ITranslator>(),
                c.ResolveKeyed<IApiService>("Manager"),
                c.Resolve<IBilingMetadataService>(),
                c.Resolve<IDialogService>(),
                c.Resolve<IConfiguration>(),
                c.Resolve<IFormatSourceFactory>(),
                c.Resolve<ITelemetryService>(),
                c.Resolve<IVolumeSalesService>())).
                ExternallyOwned();

            // The review step of volume sales. It reads the same VolumeSalesService singleton as
            // the entry screen.
            containerBuilder.Register(c => new VolumeSalesReviewViewModel(
                    c.Resolve<INavigationService>(),
                    c.Resolve<INavigationStore>(),
                    c.Resolve<ITranslator>(),
                    c.ResolveKeyed<IApiService>("Manager"),
                    c.Resolve<IDialogService>(),
                    c.Resolve<ITelemetryService>(),
                    c.Resolve<IConfiguration>(),
                    c.Resolve<IVolumeSalesService>(),
                    c.Resolve<IBilingMetadataService>()))
                .ExternallyOwned();

            // Takes "LocalStore" then "Manager" after the translator. Both are IApiService, so
            // their order must follow the constructor by hand.
            containerBuilder.Register(c => new RecurringBillingViewModel(
                c.Resolve<INavigationService>(),
                c.Resolve<INavigationStore>(),
                c.Resolve<ITranslator>(),
                c.ResolveKeyed<IApiService>("LocalStore"),
                c.ResolveKeyed<IApiService>("Manager"),
                c.Resolve<IBilingMetadataService>(),
                c.Resolve<IDialogService>(),
                c.Resolve<IConfiguration>(),
                c.Resolve<IFormatSourceFactory>(),
                c.Resolve<ITelemetryService>())).
                ExternallyOwned();

            // Here "Manager" precedes the translator, the reverse of OneOffBillingViewModel and
            // RecurringBillingViewModel.
            containerBuilder.Register(c => new AddParkingBillingViewModel(
                    c.Resolve<INavigationService>(),
                    c.Resolve<INavigationStore>(),
                    c.ResolveKeyed<IApiService>("Manager"),
                    c.Resolve<ITranslator>(),
                    c.Resolve<IBilingMetadataService>(),
                    c.Resolve<IDialogService>(),
                    c.Resolve<IConfiguration>(),
                    c.Resolve<IFormatSourceFactory>(),
                    c.Resolve<ITelemetryService>()))
                .ExternallyOwned();

            // Upcoming bill screen. It uses the shared billing metadata singleton and
            // IConfiguration.
            containerBuilder.Register(c => new UpcommingBillViewModel(
                c.Resolve<INavigationService>(),
                c.Resolve<INavigationStore>(),
                c.ResolveKeyed<IApiService>("Manager"),
                c.Resolve<IToastMessageHelper>(),
                c.Resolve<IBilingMetadataService>(),
                c.Resolve<IConfiguration>(),
                c.Resolve<IDialogService>(),
                c.Resolve<IFormatSourceFactory>(),
                c.Resolve<ITranslator>(),
                c.Resolve<ITelemetryService>())).
                ExternallyOwned();

            // The invoice list needs no metadata or format source, only the common services plus
            // IConfiguration.
            containerBuilder.Register(c => new PreviousInvoicesViewModel(
                c.Resolve<INavigationService>(),
                c.Resolve<INavigationStore>(),
                c.ResolveKeyed<IApiService>("Manager"),
                c.Resolve<IToastMessageHelper>(),
                c.Resolve<IDialogService>(),
                c.Resolve<IConfiguration>(),
                c.Resolve<ITranslator>(),
                c.Resolve<ITelemetryService>()))
                .ExternallyOwned();

            // Gets the CreditRequestService singleton, the same object
            // PreviousInvoicesCreditViewModel receives.
            containerBuilder.Register(c => new PreviousInvoicesDetailsViewModel(
                c.Resolve<INavigationService>(),
                c.Resolve<INavigationStore>(),
                c.ResolveKeyed<IApiService>("Manager"),
                c.Resolve<ICreditRequestService>(),
                c.Resolve<IToastMessageHelper>(),
                c.Resolve<IDialogService>(),
                c.Resolve<ITranslator>(),
                c.Resolve<IBilingMetadataService>(),
                c.Resolve<IFormatSourceFactory>(),
                c.Resolve<ITelemetryService>())).
                ExternallyOwned();

            // The credit screen. It shares the credit request and billing metadata singletons with
            // the invoice details screen.
            containerBuilder.Register(c => new PreviousInvoicesCreditViewModel(
                c.Resolve<INavigationService>(),
                c.Resolve<INavigationStore>(),
                c.ResolveKeyed<IApiService>("Manager"),
                c.Resolve<IToastMessageHelper>(),
                c.Resolve<ICreditRequestService>(),
                c.Resolve<IDialogService>(),
                c.Resolve<IConfiguration>(),
                c.Resolve<ITranslator>(),
                c.Resolve<IBilingMetadataService>(),
                c.Resolve<ITelemetryService>())).
                ExternallyOwned();

            // Customer details use only the common seven services.
            containerBuilder.Register(c => new CustomerDetailsViewModel(
                c.Resolve<INavigationService>(),
                c.Resolve<INavigationStore>(),
                c.ResolveKeyed<IApiService>("Manager"),
                c.Resolve<IToastMessageHelper>(),
                c.Resolve<ITranslator>(),
                c.Resolve<ITelemetryService>(),
                c.Resolve<IDialogService>())).
                ExternallyOwned();

            // Receives the GlobalSearchService through its IGlobalHelpService registration.
            containerBuilder.Register(c => new GlobalSearchViewModel(
                c.Resolve<INavigationService>(),
                c.Resolve<INavigationStore>(),
                c.ResolveKeyed<IApiService>("Manager"),
                c.Resolve<IToastMessageHelper>(),
                c.Resolve<IGlobalHelpService>(),
                c.Resolve<ITelemetryService>(),
                c.Resolve<IDialogService>())).
                ExternallyOwned();

            // Same arguments as GlobalSearchViewModel. Each resolve still gets its own new
            // GlobalSearchService.
            containerBuilder.Register(c => new GlobalSearchResultViewModel(
                c.Resolve<INavigationService>(),
                c.Resolve<INavigationStore>(),
                c.ResolveKeyed<IApiService>("Manager"),
                c.Resolve<IToastMessageHelper>(),
                c.Resolve<IGlobalHelpService>(),
                c.Resolve<ITelemetryService>(),
                c.Resolve<IDialogService>())).
                ExternallyOwned();

            // Contact details use only the common seven services.
            containerBuilder.Register(c => new ContactDetailsViewModel(
                c.Resolve<INavigationService>(),
                c.Resolve<INavigationStore>(),
                c.ResolveKeyed<IApiService>("Manager"),
                c.Resolve<IToastMessageHelper>(),
                c.Resolve<ITranslator>(),
                c.Resolve<ITelemetryService>(),
                c.Resolve<IDialogService>())).
                ExternallyOwned();

            // The contact picker takes billing metadata in place of the toast helper.
            containerBuilder.Register(c => new ContactPickerViewModel(
                c.Resolve<INavigationService>(),
                c.Resolve<INavigationStore>(),
                c.ResolveKeyed<IApiService>("Manager"),
                c.Resolve<IBilingMetadataService>(),
                c.Resolve<ITranslator>(),
                c.Resolve<ITelemetryService>(),
                c.Resolve<IDialogService>())).
                ExternallyOwned();

            // IConfiguration is the last argument in this constructor.
            containerBuilder.Register(c => new DocumentsAndEmailsViewModel(
                c.Resolve<INavigationService>(),
                c.Resolve<INavigationStore>(),
                c.ResolveKeyed<IApiService>("Manager"),
                c.Resolve<IToastMessageHelper>(),
                c.Resolve<IDialogService>(),
                c.Resolve<IFormatSourceFactory>(),
                c.Resolve<ITranslator>(),
                c.Resolve<ITelemetryService>(),
                c.Resolve<IConfiguration>())).
                ExternallyOwned();

            // Takes IFileHelper and a new EmlFileHelper. IFileHelper is the same service type the
            // two SQLite repository lambdas resolve.
            containerBuilder.Register(c => new DocumentDetailsViewModel(
                c.Resolve<INavigationService>(),
                c.Resolve<INavigationStore>(),
                c.ResolveKeyed<IApiService>("Manager"),
                c.Resolve<IFileHelper>(),
                c.Resolve<IEmlFileHelper>(),
                c.Resolve<ITranslator>(),
                c.Resolve<IFormatSourceFactory>(),
                c.Resolve<ITelemetryService>(),
                c.Resolve<IDialogService>(),
                c.Resolve<IDeviceHelper>())).
                ExternallyOwned();

            // Add-file screen, with the common services in a different order: the dialog service
            // comes before the translator.
            containerBuilder.Register(c => new AddFileDocumentViewModel(
                c.Resolve<INavigationService>(),
                c.Resolve<INavigationStore>(),
                c.ResolveKeyed<IApiService>("Manager"),
                c.Resolve<IToastMessageHelper>(),
                c.Resolve<IDialogService>(),
                c.Resolve<ITranslator>(),
                c.Resolve<ITelemetryService>())).
                ExternallyOwned();

            // The three AddEfile view models share one argument list: navigation, store,
            // "Manager", translator, telemetry, dialog.
            containerBuilder.Register(c => new AddEfileDocumentViewModel(
                    c.Resolve<INavigationService>(),
                    c.Resolve<INavigationStore>(),
                    c.ResolveKeyed<IApiService>("Manager"),
                    c.Resolve<ITranslator>(),
                    c.Resolve<ITelemetryService>(),
                    c.Resolve<IDialogService>())).
                ExternallyOwned();

            // Same arguments as AddEfileDocumentViewModel.
            containerBuilder.Register(c => new AddEfileConfirmationViewModel(
                c.Resolve<INavigationService>(),
                c.Resolve<INavigationStore>(),
                c.ResolveKeyed<IApiService>("Manager"),
                c.Resolve<ITranslator>(),
                c.Resolve<ITelemetryService>(),
                c.Resolve<IDialogService>())).
                ExternallyOwned();

            // Same arguments as AddEfileDocumentViewModel.
            containerBuilder.Register(c => new AddEfileCategoryViewModel(
                c.Resolve<INavigationService>(),
                c.Resolve<INavigationStore>(),
                c.ResolveKeyed<IApiService>("Manager"),
                c.Resolve<ITranslator>(),
                c.Resolve<ITelemetryService>(),
                c.Resolve<IDialogService>())).
                ExternallyOwned();

            // The amend-agreement add-file screen, with the same argument shape as the AddEfile
            // view models.
            containerBuilder.Register(c => new AmendAgreementAddFileViewModel(
                c.Resolve<INavigationService>(),
                c.Resolve<INavigationStore>(),
                c.ResolveKeyed<IApiService>("Manager"),
                c.Resolve<ITranslator>(),
                c.Resolve<ITelemetryService>(),
                c.Resolve<IDialogService>())).
                ExternallyOwned();

            // Booking details. It takes format sources and configuration but no toast helper.
            containerBuilder.Register(c => new BookingDetailsViewModel(
                c.Resolve<INavigationService>(),
                c.Resolve<INavigationStore>(),
                c.ResolveKeyed<IApiService>("Manager"),
                c.Resolve<IDialogService>(),
                c.Resolve<IConfiguration>(),
                c.Resolve<ITranslator>(),
                c.Resolve<IFormatSourceFactory>(),
                c.Resolve<ITelemetryService>())).
                ExternallyOwned();

            // Country code picker. It takes no translator.
            containerBuilder.Register(c => new CountryCodeViewModel(
                c.Resolve<INavigationService>(),
                c.Resolve<INavigationStore>(),
                c.ResolveKeyed<IApiService>("Manager"),
                c.Resolve<IToastMessageHelper>(),
                c.Resolve<ITelemetryService>(),
                c.Resolve<IDialogService>())).
                ExternallyOwned();

            // The three ticket list view models take identical arguments, including IDeviceHelper.
            containerBuilder.Register(c => new ViewAllCenterTicketsViewModel(
                c.Resolve<INavigationService>(),
                c.Resolve<INavigationStore>(),
                c.ResolveKeyed<IApiService>("Manager"),
                c.Resolve<IToastMessageHelper>(),
                c.Resolve<IFormatSourceFactory>(),
                c.Resolve<IConfiguration>(),
                c.Resolve<ITranslator>(),
                c.Resolve<ITelemetryService>(),
                c.Resolve<IDialogService>(),
                c.Resolve<IDeviceHelper>())).
                ExternallyOwned();

            // Same arguments as ViewAllCenterTicketsViewModel.
            containerBuilder.Register(c => new ViewAllCompanyTicketsViewModel(
                c.Resolve<INavigationService>(),
                c.Resolve<INavigationStore>(),
                c.ResolveKeyed<IApiService>("Manager"),
                c.Resolve<IToastMessageHelper>(),
                c.Resolve<IFormatSourceFactory>(),
                c.Resolve<IConfiguration>(),
                c.Resolve<ITranslator>(),
                c.Resolve<ITelemetryService>(),
                c.Resolve<IDialogService>(),
                c.Resolve<IDeviceHelper>())).
                ExternallyOwned();

            // Same arguments as ViewAllCenterTicketsViewModel.
            containerBuilder.Register(c => new ViewAllPersonalTicketsViewModel(
                c.Resolve<INavigationService>(),
                c.Resolve<INavigationStore>(),
                c.ResolveKeyed<IApiService>("Manager"),
                c.Resolve<IToastMessageHelper>(),
                c.Resolve<IFormatSourceFactory>(),
                c.Resolve<IConfiguration>(),
                c.Resolve<ITranslator>(),
                c.Resolve<ITelemetryService>(),
                c.Resolve<IDialogService>(),
                c.Resolve<IDeviceHelper>())).
                ExternallyOwned();

            // Payment details use only common services.
            containerBuilder.Register(c => new PaymentDetailsViewModel(
                c.Resolve<INavigationService>(),
                c.Resolve<INavigationStore>(),
                c.ResolveKeyed<IApiService>("Manager"),
                c.Resolve<IToastMessageHelper>(),
                c.Resolve<ITranslator>(),
                c.Resolve<IDialogService>(),
                c.Resolve<ITelemetryService>())).
                ExternallyOwned();

            // Booking selection adds format sources to the common set.
            containerBuilder.Register(c => new BookingSelectionViewModel(
                c.Resolve<INavigationService>(),
                c.Resolve<INavigationStore>(),
                c.ResolveKeyed<IApiService>("Manager"),
                c.Resolve<IToastMessageHelper>(),
                c.Resolve<IFormatSourceFactory>(),
                c.Resolve<ITranslator>(),
                c.Resolve<ITelemetryService>(),
                c.Resolve<IDialogService>())).
                ExternallyOwned();

            // Business lounge visits take format sources but no toast helper.
            containerBuilder.Register(c => new BusinessLoungeVisitsViewModel(
                c.Resolve<INavigationService>(),
                c.Resolve<INavigationStore>(),
                c.ResolveKeyed<IApiService>("Manager"),
                c.Resolve<IFormatSourceFactory>(),
                c.Resolve<ITranslator>(),
                c.Resolve<ITelemetryService>(),
                c.Resolve<IDialogService>())).
                ExternallyOwned();

            // Here the toast helper comes before "Manager", the reverse of most lambdas. The types
            // differ, so the compiler catches a swap.
            containerBuilder.Register(c => new CustomerBookingsViewModel(
                c.Resolve<INavigationService>(),
                c.Resolve<INavigationStore>(),
                c.Resolve<IToastMessageHelper>(),
                c.ResolveKeyed<IApiService>("Manager"),
                c.Resolve<ITranslator>(),
                c.Resolve<IBilingMetadataService>(),
                c.Resolve<ITelemetryService>(),
                c.Resolve<IDialogService>())).
                ExternallyOwned();

            // Parking selection also puts the toast helper before "Manager".
            containerBuilder.Register(c => new ParkingSelectionViewModel(
                c.Resolve<INavigationService>(),
                c.Resolve<INavigationStore>(),
                c.Resolve<IToastMessageHelper>(),
                c.ResolveKeyed<IApiService>("Manager"),
                c.Resolve<IBilingMetadataService>(),
                c.Resolve<IDialogService>(),
                c.Resolve<IFormatSourceFactory>(),
                c.Resolve<ITranslator>(),
                c.Resolve<ITelemetryService>())).
                ExternallyOwned();

            // Lounge booking details take IConfiguration before the toast helper.
            containerBuilder.Register(c => new BusinessLoungeBookingDetailsViewModel(
                c.Resolve<INavigationService>(),
                c.Resolve<INavigationStore>(),
                c.ResolveKeyed<IApiService>("Manager"),
                c.Resolve<IDialogService>(),
                c.Resolve<IConfiguration>(),
                c.Resolve<IToastMessageHelper>(),
                c.Resolve<ITranslator>(),
                c.Resolve<ITelemetryService>()))
                .ExternallyOwned();

            // Membership details use common services only.
            containerBuilder.Register(c => new BusinessLoungeMembershipDetailsViewModel(
                c.Resolve<INavigationService>(),
                c.Resolve<INavigationStore>(),
                c.ResolveKeyed<IApiService>("Manager"),
                c.Resolve<IToastMessageHelper>(),
                c.Resolve<IDialogService>(),
                c.Resolve<ITranslator>(),
                c.Resolve<ITelemetryService>())).
                ExternallyOwned();

            // Calendar booking details add format sources and configuration.
            containerBuilder.Register(c => new CalendarBookingDetailsViewModel(
                c.Resolve<INavigationService>(),
                c.Resolve<INavigationStore>(),
                c.ResolveKeyed<IApiService>("Manager"),
                c.Resolve<IToastMessageHelper>(),
                c.Resolve<IFormatSourceFactory>(),
                c.Resolve<IConfiguration>(),
                c.Resolve<ITranslator>(),
                c.Resolve<ITelemetryService>(),
                c.Resolve<IDialogService>())).
                ExternallyOwned();

            // Another view model taking "LocalStore" then "Manager".
            containerBuilder.Register(c => new ExpenseInquiryViewModel(
                c.Resolve<INavigationService>(),
                c.Resolve<INavigationStore>(),
                c.ResolveKeyed<IApiService>("LocalStore"),
                c.ResolveKeyed<IApiService>("Manager"),
                c.Resolve<IToastMessageHelper>(),
                c.Resolve<ITranslator>(),
                c.Resolve<ITelemetryService>(),
                c.Resolve<IDialogService>())).
                ExternallyOwned();

            // The expense inquiry confirmation step reads IConfiguration.
            containerBuilder.Register(c => new ExpenseInquiryConfirmationViewModel(
                c.Resolve<INavigationService>(),
                c.Resolve<INavigationStore>(),
                c.ResolveKeyed<IApiService>("Manager"),
                c.Resolve<IToastMessageHelper>(),
                c.Resolve<IDialogService>(),
                c.Resolve<IConfiguration>(),
                c.Resolve<ITranslator>(),
                c.Resolve<ITelemetryService>())).
                ExternallyOwned();

            // The summary confirmation takes no toast helper.
            containerBuilder.Register(c => new SummaryConfirmationViewModel(
                c.Resolve<INavigationService>(),
                c.Resolve<INavigationStore>(),
                c.ResolveKeyed<IApiService>("Manager"),
                c.Resolve<IDialogService>(),
                c.Resolve<IConfiguration>(),
                c.Resolve<IFormatSourceFactory>(),
                c.Resolve<ITranslator>(),
                c.Resolve<ITelemetryService>())).
                ExternallyOwned();

            // The reason screen takes IConfiguration fourth.
            containerBuilder.Register(c => new ReasonViewModel(
                c.Resolve<INavigationService>(),
                c.Resolve<INavigationStore>(),
                c.ResolveKeyed<IApiService>("Manager"),
                c.Resolve<IConfiguration>(),
                c.Resolve<IDialogService>(),
                c.Resolve<ITranslator>(),
                c.Resolve<ITelemetryService>())).
                ExternallyOwned();

            // Built from the IBaseServiceProvider bundle alone. It therefore gets a new provider,
            // which in turn holds new navigation and dialog services.
            containerBuilder.Register(c => new HomePageViewModel(c.Resolve<IBaseServiceProvider>())).
                ExternallyOwned();

            // The lounge checkout has the same argument shape as SummaryConfirmationViewModel.
            containerBuilder.Register(c => new BusinessLoungeCheckOutViewModel(
                c.Resolve<INavigationService>(),
                c.Resolve<INavigationStore>(),
                c.ResolveKeyed<IApiService>("Manager"),
                c.Resolve<IDialogService>(),
                c.Resolve<IConfiguration>(),
                c.Resolve<IFormatSourceFactory>(),
                c.Resolve<ITranslator>(),
                c.Resolve<ITelemetryService>())).
                ExternallyOwned();

            // As in CategoryListViewModel, the "Manager" service is cast with as, which gives null
            // if it does not implement IAuthorizationService.
            containerBuilder.Register(c => new DeviceTypePickerViewModel(
                c.Resolve<INavigationService>(),
                c.Resolve<INavigationStore>(),
                c.ResolveKeyed<IApiService>("Manager") as IAuthorizationService,
                c.Resolve<IDeviceTypeService>(),
                c.Resolve<ITranslator>(),
                c.Resolve<ITelemetryService>(),
                c.Resolve<IDialogService>())).
                ExternallyOwned();

            // Entry to the amend-agreement flow. Every amend view model below that takes
            // IBreMetadataFactory shares that singleton.
            containerBuilder.Register(c => new SelectAgreementViewModel(
                c.Resolve<INavigationService>(),
                c.Resolve<INavigationStore>(),
                c.ResolveKeyed<IApiService>("Manager"),
                c.Resolve<IToastMessageHelper>(),
                c.Resolve<ITranslator>(),
                c.Resolve<IDialogService>(),
                c.Resolve<IBreMetadataFactory>(),
                c.Resolve<ITelemetryService>())).
                ExternallyOwned();

            // Renewal price amendment. It takes configuration, Bre metadata and format sources
            // after the translator.
            containerBuilder.Register(c => new AmendUpcomingRenewalPriceViewModel(
                c.Resolve<INavigationService>(),
                c.Resolve<INavigationStore>(),
                c.ResolveKeyed<IApiService>("Manager"),
                c.Resolve<IToastMessageHelper>(),
                c.Resolve<ITranslator>(),
                c.Resolve<IConfiguration>(),
                c.Resolve<IBreMetadataFactory>(),
                c.Resolve<IFormatSourceFactory>(),
                c.Resolve<ITelemetryService>(),
                c.Resolve<IDialogService>())).
                ExternallyOwned();

            // Like AmendUpcomingRenewalPriceViewModel, but with IUsersService as well, which is
            // new per resolve and wraps the "Manager" singleton.
            containerBuilder.Register(c => new AmendUpcomingRenewalViewModel(
                c.Resolve<INavigationService>(),
                c.Resolve<INavigationStore>(),
                c.ResolveKeyed<IApiService>("Manager"),
                c.Resolve<IToastMessageHelper>(),
                c.Resolve<ITranslator>(),
                c.Resolve<IConfiguration>(),
                c.Resolve<IBreMetadataFactory>(),
                c.Resolve<IFormatSourceFactory>(),
                c.Resolve<IUsersService>(),
                c.Resolve<ITelemetryService>(),
                c.Resolve<IDialogService>())).
                ExternallyOwned();

            // Same arguments as AmendUpcomingRenewalViewModel.
            containerBuilder.Register(c => new AmendRecentRenewalViewModel(
                c.Resolve<INavigationService>(),
                c.Resolve<INavigationStore>(),
                c.ResolveKeyed<IApiService>("Manager"),
                c.Resolve<IToastMessageHelper>(),
                c.Resolve<ITranslator>(),
                c.Resolve<IConfiguration>(),
                c.Resolve<IBreMetadataFactory>(),
                c.Resolve<IFormatSourceFactory>(),
                c.Resolve<IUsersService>(),
                c.Resolve<ITelemetryService>(),
                c.Resolve<IDialogService>())).
                ExternallyOwned();

            // Same arguments as AmendUpcomingRenewalViewModel.
            containerBuilder.Register(
                c => new RenewRecentTerminationViewModel(
                    c.Resolve<INavigationService>(),
                    c.Resolve<INavigationStore>(),
                    c.ResolveKeyed<IApiService>("Manager"),
                    c.Resolve<IToastMessageHelper>(),
                    c.Resolve<ITranslator>(),
                    c.Resolve<IConfiguration>(),
                    c.Resolve<IBreMetadataFactory>(),
                    c.Resolve<IFormatSourceFactory>(),
                    c.Resolve<IUsersService>(),
                    c.Resolve<ITelemetryService>(),
                    c.Resolve<IDialogService>())).
                ExternallyOwned();

            // Same arguments as AmendUpcomingRenewalViewModel.
            containerBuilder.Register(c => new MoveWithinThisCentreViewModel(
                c.Resolve<INavigationService>(),
                c.Resolve<INavigationStore>(),
                c.ResolveKeyed<IApiService>("Manager"),
                c.Resolve<IToastMessageHelper>(),
                c.Resolve<ITranslator>(),
                c.Resolve<IConfiguration>(),
                c.Resolve<IBreMetadataFactory>(),
                c.Resolve<IFormatSourceFactory>(),
                c.Resolve<IUsersService>(),
                c.Resolve<ITelemetryService>(),
                c.Resolve<IDialogService>())).
                ExternallyOwned();

            // Same as the renewal view models but without IUsersService.
            containerBuilder.Register(c => new MoveToAnotherCentreDetailViewModel(
                c.Resolve<INavigationService>(),
                c.Resolve<INavigationStore>(),
                c.ResolveKeyed<IApiService>("Manager"),
                c.Resolve<IToastMessageHelper>(),
                c.Resolve<ITranslator>(),
                c.Resolve<IConfiguration>(),
                c.Resolve<IBreMetadataFactory>(),
                c.Resolve<IFormatSourceFactory>(),
                c.Resolve<ITelemetryService>(),
                c.Resolve<IDialogService>())).
                ExternallyOwned();

            // The centre picker for moving. Its dependencies match MyStatusCenterPickerViewModel
            // and are in the same order.
            containerBuilder.Register(c => new MoveToAnotherCentrePickerViewModel(
                c.Resolve<INavigationService>(),
                c.Resolve<INavigationStore>(),
                c.ResolveKeyed<IApiService>("Manager"),
                c.Resolve<IDialogService>(),
                c.Resolve<IGeolocator>(),
                c.Resolve<IToastMessageHelper>(),
                c.Resolve<IConfiguration>(),
                c.Resolve<ISettingsService>(),
                c.Resolve<ITranslator>(),
                c.Resolve<ITelemetryService>(),
                c.Resolve<IPermissionsService>())).
                ExternallyOwned();

            // Same arguments as MoveToAnotherCentreDetailViewModel.
            containerBuilder.Register(c => new ChangeProductViewModel(
                c.Resolve<INavigationService>(),
                c.Resolve<INavigationStore>(),
                c.ResolveKeyed<IApiService>("Manager"),
                c.Resolve<IToastMessageHelper>(),
                c.Resolve<ITranslator>(),
                c.Resolve<IConfiguration>(),
                c.Resolve<IBreMetadataFactory>(),
                c.Resolve<IFormatSourceFactory>(),
                c.Resolve<ITelemetryService>(),
                c.Resolve<IDialogService>())).
                ExternallyOwned();

            // Same arguments as ChangeProductViewModel.
            containerBuilder.Register(c => new UpgradeDowngradeProductViewModel(
                    c.Resolve<INavigationService>(),
                    c.Resolve<INavigationStore>(),
                    c.ResolveKeyed<IApiService>("Manager"),
                    c.Resolve<IToastMessageHelper>(),
                    c.Resolve<ITranslator>(),
                    c.Resolve<IConfiguration>(),
                    c.Resolve<IBreMetadataFactory>(),
                    c.Resolve<IFormatSourceFactory>(),
                    c.Resolve<ITelemetryService>(),
                    c.Resolve<IDialogService>())).
                ExternallyOwned();

            // Same arguments as ChangeProductViewModel.
            containerBuilder.Register(c => new RequestToEarlyTerminateViewModel(
                    c.Resolve<INavigationService>(),
                    c.Resolve<INavigationStore>(),
                    c.ResolveKeyed<IApiService>("Manager"),
                    c.Resolve<IToastMessageHelper>(),
                    c.Resolve<ITranslator>(),
                    c.Resolve<IConfiguration>(),
                    c.Resolve<IBreMetadataFactory>(),
                    c.Resolve<IFormatSourceFactory>(),
                    c.Resolve<ITelemetryService>(),
                    c.Resolve<IDialogService>())).
                ExternallyOwned();

            // The user selection step takes IConfiguration but no Bre metadata.
            containerBuilder.Register(c => new SelectUserViewModel(
                    c.Resolve<INavigationService>(),
                    c.Resolve<INavigationStore>(),
                    c.ResolveKeyed<IApiService>("Manager"),
                    c.Resolve<IToastMessageHelper>(),
                    c.Resolve<ITranslator>(),
                    c.Resolve<IConfiguration>(),
                    c.Resolve<ITelemetryService>(),
                    c.Resolve<IDialogService>())).
                ExternallyOwned();

            // The inventory selection step takes format sources but no configuration.
            containerBuilder.Register(c => new AmendAgreementSelectInventoryViewModel(
                    c.Resolve<INavigationService>(),
                    c.Resolve<INavigationStore>(),
                    c.ResolveKeyed<IApiService>("Manager"),
                    c.Resolve<IToastMessageHelper>(),
                    c.Resolve<ITranslator>(),
                    c.Resolve<IFormatSourceFactory>(),
                    c.Resolve<ITelemetryService>(),
                    c.Resolve<IDialogService>())).
                ExternallyOwned();

            // Registered only under IUserConfirmationDialogResult, because As replaces the default
            // registration as the concrete type. Its dialog view is registered separately for
            // IDialogView<UserConfirmationDialogViewModel>.
            containerBuilder.RegisterType<UserConfirmationDialogViewModel>().As<IUserConfirmationDialogResult>().ExternallyOwned();

            // WorldKeyPin screen, using common services only.
            containerBuilder.Register(c => new WorldKeyPinViewModel(
                c.Resolve<INavigationService>(),
                c.Resolve<INavigationStore>(),
                c.ResolveKeyed<IApiService>("Manager"),
                c.Resolve<IToastMessageHelper>(),
                c.Resolve<IDialogService>(),
                c.Resolve<ITranslator>(),
                c.Resolve<ITelemetryService>())).
                ExternallyOwned();


            // The three Crm view models take one argument list, with no toast helper and with Bre
            // metadata and format sources.
            containerBuilder.Register(c => new AmendUpcomingRenewalCrmViewModel(
                c.Resolve<INavigationService>(),
                c.Resolve<INavigationStore>(),
                c.ResolveKeyed<IApiService>("Manager"),
                c.Resolve<ITranslator>(),
                c.Resolve<IBreMetadataFactory>(),
                c.Resolve<IFormatSourceFactory>(),
                c.Resolve<ITelemetryService>(),
                c.Resolve<IDialogService>())).
                ExternallyOwned();

            // Same arguments as AmendUpcomingRenewalCrmViewModel.
            containerBuilder.Register(c => new AmendRecentRenewalCrmViewModel(
                c.Resolve<INavigationService>(),
                c.Resolve<INavigationStore>(),
                c.ResolveKeyed<IApiService>("Manager"),
                c.Resolve<ITranslator>(),
                c.Resolve<IBreMetadataFactory>(),
                c.Resolve<IFormatSourceFactory>(),
                c.Resolve<ITelemetryService>(),
                c.Resolve<IDialogService>())).
                ExternallyOwned();

            // Same arguments as AmendUpcomingRenewalCrmViewModel.
            containerBuilder.Register(c => new RenewRecentTerminationCrmViewModel(
                c.Resolve<INavigationService>(),
                c.Resolve<INavigationStore>(),
                c.ResolveKeyed<IApiService>("Manager"),
                c.Resolve<ITranslator>(),
                c.Resolve<IBreMetadataFactory>(),
                c.Resolve<IFormatSourceFactory>(),
                c.Resolve<ITelemetryService>(),
                c.Resolve<IDialogService>())).
                ExternallyOwned();

            // Inventory management. It takes IDeviceHelper between Bre metadata and format
            // sources.
            containerBuilder.Register(c => new ManageInventoryViewModel(
                c.Resolve<INavigationService>(),
                c.Resolve<INavigationStore>(),
                c.ResolveKeyed<IApiService>("Manager"),
                c.Resolve<IToastMessageHelper>(),
                c.Resolve<ITranslator>(),
                c.Resolve<ITelemetryService>(),
                c.Resolve<IDialogService>(),
                c.Resolve<IBreMetadataFactory>(),
                c.Resolve<IDeviceHelper>(),
                c.Resolve<IFormatSourceFactory>())).
                ExternallyOwned();

            // Payment allocation puts Bre metadata before format sources.
            containerBuilder.Register(c => new PaymentAllocationViewModel(
                c.Resolve<INavigationService>(),
                c.Resolve<INavigationStore>(),
                c.ResolveKeyed<IApiService>("Manager"),
                c.Resolve<IToastMessageHelper>(),
                c.Resolve<ITranslator>(),
                c.Resolve<ITelemetryService>(),
                c.Resolve<IDialogService>(),
                c.Resolve<IBreMetadataFactory>(),
                c.Resolve<IFormatSourceFactory>())).
                ExternallyOwned();
            // Here format sources come before telemetry and Bre metadata is last. That order
            // differs from PaymentAllocationViewModel.
            containerBuilder.Register(c => new RequestRetainerTransferViewModel(
                c.Resolve<INavigationService>(),
                c.Resolve<INavigationStore>(),
                c.ResolveKeyed<IApiService>("Manager"),
                c.Resolve<IToastMessageHelper>(),
                c.Resolve<ITranslator>(),
                c.Resolve<IFormatSourceFactory>(),
                c.Resolve<ITelemetryService>(),
                c.Resolve<IDialogService>(),
                c.Resolve<IBreMetadataFactory>())).
                ExternallyOwned();
            // Same argument order as PaymentAllocationViewModel.
            containerBuilder.Register(c => new BookingCorrectionViewModel(
                c.Resolve<INavigationService>(),
                c.Resolve<INavigationStore>(),
                c.ResolveKeyed<IApiService>("Manager"),
                c.Resolve<IToastMessageHelper>(),
                c.Resolve<ITranslator>(),
                c.Resolve<ITelemetryService>(),
                c.Resolve<IDialogService>(),
                c.Resolve<IBreMetadataFactory>(),
                c.Resolve<IFormatSourceFactory>())).
                ExternallyOwned();
            // Same argument order as RequestRetainerTransferViewModel.
            containerBuilder.Register(c => new NumberOfOccupantsViewModel(
                c.Resolve<INavigationService>(),
                c.Resolve<INavigationStore>(),
                c.ResolveKeyed<IApiService>("Manager"),
                c.Resolve<IToastMessageHelper>(),
                c.Resolve<ITranslator>(),
                c.Resolve<IFormatSourceFactory>(),
                c.Resolve<ITelemetryService>(),
                c.Resolve<IDialogService>(),
                c.Resolve<IBreMetadataFactory>())).
                ExternallyOwned();
            // The log task add-file screen uses common services only.
            containerBuilder.Register(c => new LogTaskAddFileViewModel(
                c.Resolve<INavigationService>(),
                c.Resolve<INavigationStore>(),
                c.ResolveKeyed<IApiService>("Manager"),
                c.Resolve<IToastMessageHelper>(),
                c.Resolve<ITranslator>(),
                c.Resolve<ITelemetryService>(),
                c.Resolve<IDialogService>())).
                ExternallyOwned();
            // Same argument order as RequestRetainerTransferViewModel.
            containerBuilder.Register(c => new SetUpTaxExemptionsViewModel(
                c.Resolve<INavigationService>(),
                c.Resolve<INavigationStore>(),
                c.ResolveKeyed<IApiService>("Manager"),
                c.Resolve<IToastMessageHelper>(),
                c.Resolve<ITranslator>(),
                c.Resolve<IFormatSourceFactory>(),
                c.Resolve<ITelemetryService>(),
                c.Resolve<IDialogService>(),
                c.Resolve<IBreMetadataFactory>())).
                ExternallyOwned();
            // Add and edit company take the same arguments, with IConfiguration last.
            containerBuilder.Register(c => new AddCompanyViewModel(
                c.Resolve<INavigationService>(),
                c.Resolve<INavigationStore>(),
                c.ResolveKeyed<IApiService>("Manager"),
                c.Resolve<IToastMessageHelper>(),
                c.Resolve<ITranslator>(),
                c.Resolve<ITelemetryService>(),
                c.Resolve<IDialogService>(),
                c.Resolve<IBreMetadataFactory>(),
                c.Resolve<IConfiguration>())).
                ExternallyOwned();
            // Same arguments as AddCompanyViewModel.
            containerBuilder.Register(c => new EditCompanyViewModel(
                c.Resolve<INavigationService>(),
                c.Resolve<INavigationStore>(),
                c.ResolveKeyed<IApiService>("Manager"),
                c.Resolve<IToastMessageHelper>(),
                c.Resolve<ITranslator>(),
                c.Resolve<ITelemetryService>(),
                c.Resolve<IDialogService>(),
                c.Resolve<IBreMetadataFactory>(),
                c.Resolve<IConfiguration>())).
                ExternallyOwned();
            #endregion VIEWMODEL

            #region VIEW

            // Each view is registered under IView or IDialogView of its view model type, and built
            // new per resolve by constructor injection. ExternallyOwned leaves disposal of the
            // page to whoever resolves it.
            containerBuilder.RegisterType<CategoryView>().As<IView<CategoryViewModel>>().ExternallyOwned();
            // Registered as StartupView itself. The next line registers a second, separate lambda
            // for IView<StartupViewModel>. Each resolve builds a new view with a new
            // StartupViewModel and a new base view service provider.
            containerBuilder.Register(c => new StartupView(c.Resolve<StartupViewModel>(), c.Resolve<IBaseViewServiceProvider>())).ExternallyOwned();
            // The IView<StartupViewModel> registration. The StartupViewModel it resolves comes
            // from the StartupViewModel lambda, so it has the "Manager" and "LocalStore"
            // arguments.
            containerBuilder.Register(c => new StartupView(c.Resolve<StartupViewModel>(), c.Resolve<IBaseViewServiceProvider>())).As<IView<StartupViewModel>>().ExternallyOwned();
            // NavigationHost is the page paired with CategoryListViewModel.
            containerBuilder.RegisterType<NavigationHost>().As<IView<CategoryListViewModel>>().ExternallyOwned();
            containerBuilder.RegisterType<SettingsView>().As<IView<SettingsViewModel>>().ExternallyOwned();
            containerBuilder.RegisterType<UserSettingsView>().As<IView<UserSettingsViewModel>>().ExternallyOwned();
            containerBuilder.RegisterType<DeveloperSettingsPage>().As<IView<DeveloperSettingsPageViewModel>>().ExternallyOwned();
            // One view type serves two view model types. Each line is a separate registration,
            // keyed by the interface it is exposed as.
            containerBuilder.RegisterType<NavigationItemView>().As<IView<NavigationItemViewModel>>().ExternallyOwned();
            // NavigationItemView is also the page for TimeAttendanceNavigationItemViewModel.
            containerBuilder.RegisterType<NavigationItemView>().As<IView<TimeAttendanceNavigationItemViewModel>>().ExternallyOwned();
            containerBuilder.RegisterType<AboutPage>().As<IView<AboutViewModel>>().ExternallyOwned();
            containerBuilder.RegisterType<MyStatusView>().As<IView<MyStatusViewModel>>().ExternallyOwned();
            containerBuilder.RegisterType<MyStatusCentrePickerView>().As<IView<MyStatusCenterPickerViewModel>>().ExternallyOwned();
            containerBuilder.RegisterType<MyActivityView>().As<IView<MyActivityViewModel>>().ExternallyOwned();
            containerBuilder.RegisterType<TeamStatusView>().As<IView<TeamStatusViewModel>>().ExternallyOwned();
            containerBuilder.RegisterType<CentrePickerView>().As<IView<CentrePickerViewModel>>().ExternallyOwned();
            containerBuilder.RegisterType<BookTimeOffView>().As<IView<BookTimeOffViewModel>>().ExternallyOwned();
            containerBuilder.RegisterType<BookTimeOffPartialDaysView>().As<IView<BookTimeOffPartialDaysViewModel>>().ExternallyOwned();
            containerBuilder.RegisterType<ViewTimeOffView>().As<IView<ViewTimeOffViewModel>>().ExternallyOwned();
            containerBuilder.RegisterType<CustomerPickerView>().As<IView<CustomerPickerViewModel>>().ExternallyOwned();
            containerBuilder.RegisterType<WorkflowSelectionView>().As<IView<WorkflowSelectionViewModel>>().ExternallyOwned();
            containerBuilder.RegisterType<WorkflowView>().As<IView<WorkflowViewModel>>().ExternallyOwned();
            containerBuilder.RegisterType<ConfirmationView>().As<IView<ConfirmationViewModel>>().ExternallyOwned();
            containerBuilder.RegisterType<ConfirmationMessageView>().As<IView<ConfirmationMessageViewModel>>().ExternallyOwned();
            containerBuilder.RegisterType<TicketDescriptionView>().As<IView<TicketDescriptionViewModel>>().ExternallyOwned();
            containerBuilder.RegisterType<CustomerDetailsView>().As<IView<CustomerDetailsViewModel>>().ExternallyOwned();
            containerBuilder.RegisterType<ContactDetailsView>().As<IView<ContactDetailsViewModel>>().ExternallyOwned();
            // AddEditContactView serves both AddContactViewModel and EditContactViewModel through
            // two registrations.
            containerBuilder.RegisterType<AddEditContactView>().As<IView<AddContactViewModel>>().ExternallyOwned();
            containerBuilder.RegisterType<AddEditContactView>().As<IView<EditContactViewModel>>().ExternallyOwned();
            // Dialog views are exposed as IDialogView of their view model, a separate interface
            // from IView.
            containerBuilder.RegisterType<ConfirmationEmailDialogView>().As<IDialogView<ConfirmationEmailDialogViewModel>>().ExternallyOwned();
            containerBuilder.RegisterType<SelectorDialogView>().As<IDialogView<SelectorDialogViewModel>>().ExternallyOwned();
            // CountryCodePopUp is a page type registered as IView<CountryCodeViewModel>, not as a
            // dialog view.
            containerBuilder.RegisterType<CountryCodePopUp>().As<IView<CountryCodeViewModel>>().ExternallyOwned();
            containerBuilder.RegisterType<SelectorDialogView>().As<IDialogView<SelectorDialogViewModel>>().ExternallyOwned();
            containerBuilder.RegisterType<CalendarAvailabilityFilterView>().As<IDialogView<CalendarAvailabilityFilterViewModel>>().ExternallyOwned();
            containerBuilder.RegisterType<CalendarAvailabilityGuideView>().As<IDialogView<CalendarAvailabilityGuideViewModel>>().ExternallyOwned();
            containerBuilder.RegisterType<EditBillingGuideView>().As<IDialogView<EditBillingGuideViewModel>>().ExternallyOwned();
            containerBuilder.RegisterType<PickerPromptDialogView>().As<IDialogView<PickerPromptDialogViewModel>>().ExternallyOwned();
            containerBuilder.RegisterType<ConfirmationDialogWithDescriptionView>().As<IDialogView<ConfirmationDialogWithDescriptionViewModel>>().ExternallyOwned();
            containerBuilder.RegisterType<ConfirmationPromptDialogView>().As<IDialogView<ConfirmationPromptDialogViewModel>>().ExternallyOwned();
            containerBuilder.RegisterType<VolumeSalesConfirmationDialogView>().As<IDialogView<VolumeSalesConfirmationDialogViewModel>>().ExternallyOwned();
            containerBuilder.RegisterType<DocumentsAndEmailsView>().As<IView<DocumentsAndEmailsViewModel>>().ExternallyOwned();
            containerBuilder.RegisterType<DocumentDetailsView>().As<IView<DocumentDetailsViewModel>>().ExternallyOwned();
            containerBuilder.RegisterType<DocumentsAndEmailsFilterDialogView>().As<IDialogView<DocumentsAndEmailsFilterDialogViewModel>>().ExternallyOwned();
            containerBuilder.RegisterType<MeetingRoomFilterDialogView>().As<IDialogView<MeetingRoomFilterDialogViewModel>>().ExternallyOwned();
            containerBuilder.RegisterType<BookingDetailsView>().As<IView<BookingDetailsViewModel>>().ExternallyOwned();
            containerBuilder.RegisterType<BusinessLoungeBookingDetailsView>().As<IView<BusinessLoungeBookingDetailsViewModel>>().ExternallyOwned();
            containerBuilder.RegisterType<CustomerBookingsView>().As<IView<CustomerBookingsViewModel>>().ExternallyOwned();
            containerBuilder.RegisterType<AddEfileView>().As<IView<AddEfileDocumentViewModel>>().ExternallyOwned();
            containerBuilder.RegisterType<ContactPickerview>().As<IView<ContactPickerViewModel>>().ExternallyOwned();
            containerBuilder.RegisterType<BillingDialogView>().As<IDialogView<BillingDialogViewModel>>().ExternallyOwned();
            containerBuilder.RegisterType<CreditDialogView>().As<IDialogView<CreditDialogViewModel>>().ExternallyOwned();
            containerBuilder.RegisterType<SelectBillingItemView>().As<IView<SelectBillingItemViewModel>>().ExternallyOwned();
            // The view name differs from its view model's name: AddOneOffBillingView is paired
            // with OneOffBillingViewModel.
            containerBuilder.RegisterType<AddOneOffBillingView>().As<IView<OneOffBillingViewModel>>().ExternallyOwned();
            containerBuilder.RegisterType<VolumeSalesView>().As<IView<VolumeSalesViewModel>>().ExternallyOwned();
            containerBuilder.RegisterType<VolumeSalesReviewView>().As<IView<VolumeSalesReviewViewModel>>().ExternallyOwned();
            // AddRecurringBillingView is paired with RecurringBillingViewModel.
            containerBuilder.RegisterType<AddRecurringBillingView>().As<IView<RecurringBillingViewModel>>().ExternallyOwned();
            containerBuilder.RegisterType<AddParkingBillingView>().As<IView<AddParkingBillingViewModel>>().ExternallyOwned();
            containerBuilder.RegisterType<RequestToEarlyTerminateView>().As<IView<RequestToEarlyTerminateViewModel>>().ExternallyOwned();
            containerBuilder.RegisterType<UpcommingBillView>().As<IView<UpcommingBillViewModel>>().ExternallyOwned();
            containerBuilder.RegisterType<PreviousInvoicesView>().As<IView<PreviousInvoicesViewModel>>().ExternallyOwned();
            containerBuilder.RegisterType<PreviousInvoicesDetailsView>().As<IView<PreviousInvoicesDetailsViewModel>>().ExternallyOwned();
            containerBuilder.RegisterType<PreviousInvoicesCreditView>().As<IView<PreviousInvoicesCreditViewModel>>().ExternallyOwned();
            containerBuilder.RegisterType<CreditConfirmationDialogView>().As<IDialogView<CreditConfirmationDialogViewModel>>().ExternallyOwned();
            containerBuilder.RegisterType<AddEfileCategoryView>().As<IView<AddEfileCategoryViewModel>>().ExternallyOwned();
            containerBuilder.RegisterType<AddEfileConfirmationView>().As<IView<AddEfileConfirmationViewModel>>().ExternallyOwned();
            containerBuilder.RegisterType<PaymentDetailsView>().As<IView<PaymentDetailsViewModel>>().ExternallyOwned();
            containerBuilder.RegisterType<BookingSelectionView>().As<IView<BookingSelectionViewModel>>().ExternallyOwned();
            containerBuilder.RegisterType<BusinessLoungeVisitsView>().As<IView<BusinessLoungeVisitsViewModel>>().ExternallyOwned();
            containerBuilder.RegisterType<ParkingSelectionView>().As<IView<ParkingSelectionViewModel>>().ExternallyOwned();
            containerBuilder.RegisterType<BusinessLoungeMembershipDetailsView>().As<IView<BusinessLoungeMembershipDetailsViewModel>>().ExternallyOwned();
            containerBuilder.RegisterType<InventoryCalendarView>().As<IView<InventoryCalendarViewModel>>().ExternallyOwned();
            containerBuilder.RegisterType<CalendarBookingDetailsView>().As<IView<CalendarBookingDetailsViewModel>>().ExternallyOwned();
            containerBuilder.RegisterType<ExpenseInquiryView>().As<IView<ExpenseInquiryViewModel>>().ExternallyOwned();
            containerBuilder.RegisterType<AddFileView>().As<IView<AddFileDocumentViewModel>>().ExternallyOwned();
            containerBuilder.RegisterType<ExpenseInquiryConfirmationView>().As<IView<ExpenseInquiryConfirmationViewModel>>().ExternallyOwned();
            containerBuilder.RegisterType<EditBillingItemDialogView>().As<IDialogView<EditBillingItemDialogViewModel>>().ExternallyOwned();
            containerBuilder.RegisterType<ReasonView>().As<IView<ReasonViewModel>>().ExternallyOwned();
            containerBuilder.RegisterType<AmendAgreementAddFileView>().As<IView<AmendAgreementAddFileViewModel>>().ExternallyOwned();
            containerBuilder.RegisterType<SummaryConfirmationView>().As<IView<SummaryConfirmationViewModel>>().ExternallyOwned();
            // The page for HomePageViewModel.
            containerBuilder.RegisterType<HomePageView>().As<IView<HomePageViewModel>>().ExternallyOwned();
            containerBuilder.RegisterType<BusinessLoungeCheckOutView>().As<IView<BusinessLoungeCheckOutViewModel>>().ExternallyOwned();
            containerBuilder.RegisterType<ViewAllPersonalTicketsView>().As<IView<ViewAllPersonalTicketsViewModel>>().ExternallyOwned();
            containerBuilder.RegisterType<ViewAllCompanyTicketsView>().As<IView<ViewAllCompanyTicketsViewModel>>().ExternallyOwned();
            containerBuilder.RegisterType<ViewAllCenterTicketsView>().As<IView<ViewAllCenterTicketsViewModel>>().ExternallyOwned();
            containerBuilder.RegisterType<DateFilterDialogView>().As<IDialogView<DateFilterViewModel>>().ExternallyOwned();
            containerBuilder.RegisterType<SelectDatesDialogView>().As<IDialogView<SelectDatesDialogViewModel>>().ExternallyOwned();
            containerBuilder.RegisterType<GlobalSearchView>().As<IView<GlobalSearchViewModel>>().ExternallyOwned();
            containerBuilder.RegisterType<GlobalSearchResultView>().As<IView<GlobalSearchResultViewModel>>().ExternallyOwned();
            containerBuilder.RegisterType<SelectAgreementView>().As<IView<SelectAgreementViewModel>>().ExternallyOwned();
            containerBuilder.RegisterType<RequestPricingDialogView>().As<IDialogView<RequestPricingDialogViewModel>>().ExternallyOwned();
            containerBuilder.RegisterType<AmendUpcomingRenewalPriceView>().As<IView<AmendUpcomingRenewalPriceViewModel>>().ExternallyOwned();
            containerBuilder.RegisterType<AmendUpcomingRenewalView>().As<IView<AmendUpcomingRenewalViewModel>>().ExternallyOwned();
            containerBuilder.RegisterType<AmendRecentRenewalView>().As<IView<AmendRecentRenewalViewModel>>().ExternallyOwned();
            containerBuilder.RegisterType<RenewRecentTerminationView>().As<IView<RenewRecentTerminationViewModel>>().ExternallyOwned();
            containerBuilder.RegisterType<AmendAgreementConfirmationDialogView>().As<IDialogView<AmendAgreementConfirmationDialogViewModel>>().ExternallyOwned();
            containerBuilder.RegisterType<TermTierPricesDialogView>().As<IDialogView<TermTierPricesDialogViewModel>>().ExternallyOwned();
            containerBuilder.RegisterType<UpgradeDowngradeProductView>().As<IView<UpgradeDowngradeProductViewModel>>().ExternallyOwned();
            containerBuilder.RegisterType<MoveWithinThisCentreView>().As<IView<MoveWithinThisCentreViewModel>>().ExternallyOwned();
            containerBuilder.RegisterType<MoveToAnotherCentrePickerView>().As<IView<MoveToAnotherCentrePickerViewModel>>().ExternallyOwned();
            containerBuilder.RegisterType<MoveToAnotherCentreDetailView>().As<IView<MoveToAnotherCentreDetailViewModel>>().ExternallyOwned();
            containerBuilder.RegisterType<ChangeProductView>().As<IView<ChangeProductViewModel>>().ExternallyOwned();
            containerBuilder.RegisterType<DeviceTypePickerView>().As<IView<DeviceTypePickerViewModel>>().ExternallyOwned();
            containerBuilder.RegisterType<PreviewAgreementView>().As<IView<PreviewAgreementViewModel>>().ExternallyOwned();
            containerBuilder.RegisterType<SelectUserView>().As<IView<SelectUserViewModel>>().ExternallyOwned();
            // Paired with UserConfirmationDialogViewModel, whose view model registration is
            // exposed only as IUserConfirmationDialogResult.
            containerBuilder.RegisterType<UserConfirmationDialogView>().As<IDialogView<UserConfirmationDialogViewModel>>().ExternallyOwned();
            containerBuilder.RegisterType<AmendAgreementSelectInventoryView>().As<IView<AmendAgreementSelectInventoryViewModel>>().ExternallyOwned();
            containerBuilder.RegisterType<WorldKeyPinView>().As<IView<WorldKeyPinViewModel>>().ExternallyOwned();
            containerBuilder.RegisterType<NoticeAgreementDialogView>().As<IDialogView<NoticeAgreementDialogViewModel>>().ExternallyOwned();
            containerBuilder.RegisterType<AmendUpcomingRenewalCrmView>().As<IView<AmendUpcomingRenewalCrmViewModel>>().ExternallyOwned();
            containerBuilder.RegisterType<AmendRecentRenewalCrmView>().As<IView<AmendRecentRenewalCrmViewModel>>().ExternallyOwned();
            containerBuilder.RegisterType<RenewRecentTerminationCrmView>().As<IView<RenewRecentTerminationCrmViewModel>>().ExternallyOwned();
            containerBuilder.RegisterType<ManageInventoryView>().As<IView<ManageInventoryViewModel>>().ExternallyOwned();
            containerBuilder.RegisterType<PaymentAllocationView>().As<IView<PaymentAllocationViewModel>>().ExternallyOwned();
            containerBuilder.RegisterType<RequestRetainerTransferView>().As<IView<RequestRetainerTransferViewModel>>().ExternallyOwned();
            containerBuilder.RegisterType<BookingCorrectionView>().As<IView<BookingCorrectionViewModel>>().ExternallyOwned();
            containerBuilder.RegisterType<NumberOfOccupantsView>().As<IView<NumberOfOccupantsViewModel>>().ExternallyOwned();
            containerBuilder.RegisterType<SetUpTaxExemptionsView>().As<IView<SetUpTaxExemptionsViewModel>>().ExternallyOwned();
            containerBuilder.RegisterType<LogTaskAddFileView>().As<IView<LogTaskAddFileViewModel>>().ExternallyOwned();
            // AddEditCompanyView serves both AddCompanyViewModel and EditCompanyViewModel.
            containerBuilder.RegisterType<AddEditCompanyView>().As<IView<AddCompanyViewModel>>().ExternallyOwned();
            containerBuilder.RegisterType<AddEditCompanyView>().As<IView<EditCompanyViewModel>>().ExternallyOwned();
            // Last view registration. The date picker prompt is a dialog view.
            containerBuilder.RegisterType<DatePickerPromptDialogView>().As<IDialogView<DatePickerPromptDialogViewModel>>().ExternallyOwned();




            #endregion VIEW

            #region TELEMETRY

            // register telemetry provider
            containerBuilder.
                RegisterType<AppCenterTelemetryProvider>().
                As<ITelemetryProvider>().
                SingleInstance();


            // AutoActivate runs this at container build. It resolves the same provider collection
            // as TelemetryService, and since the AppCenterTelemetryProvider registration is a
            // singleton, the static Telemetry and TelemetryService share that provider instance.
            containerBuilder.
                Register(c =>
                {
                    // Includes every ITelemetryProvider registered before the container is built,
                    // not only the one registered above.
                    var telProviders = c.Resolve<IEnumerable<ITelemetryProvider>>();
                    // ToArray copies the providers into a new array, which is what Telemetry.Init
                    // receives.
                    Telemetry.Init(telProviders.ToArray());
                    // As in the format source block, the returned true only gives the registration
                    // a service type. The work is the Init call.
                    return true;
                }).
                AutoActivate();


            #endregion TELEMETRY
        }
    }
}
