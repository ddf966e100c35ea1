/*
 * Defines the root event identifiers for telemetry as a plain enum whose values are implicit and
 * start at 0 in declaration order. The first 44 members, Default through VolumeSales, each carry a
 * System.ComponentModel DescriptionAttribute holding a short code string. The 79 members after
 * them carry none. The enum holds no logic, so any mapping from a member to its code is done by
 * whatever reads these attributes.
 */
using System.ComponentModel;

namespace Fenmetor.BribeTec.Common.TelemetryEvents
{
    /// <summary>
    /// No member sets an explicit value, so each number is the member's position. Reordering,
    /// inserting or removing a member renumbers every member after it, which changes any stored or
    /// compared integer form while names and Description codes stay the same.
    /// </summary>
    public enum TelemetryRootEventId
    {
        /// <summary>
        /// Default is 0, so it is also what default(TelemetryRootEventId) and any unassigned field
        /// of this enum type hold.
        /// </summary>
        [Description("")]
        Default,
        [Description("INFO")]
        Info,
        [Description("CNTCTS")]
        Contacts,
        [Description("DOCEML")]
        DocumentsEmails,
        [Description("ADDSUPLR")]
        AddSupplier,
        [Description("AMNDAGRMT")]
        AmendAgreement,
        [Description("STATSTIMEOFF")]
        StatusAndTimeOff,
        [Description("ADDBILLITEM")]
        AddBillingItem,
        [Description("PREVBILL")]
        PreviousBilling,
        [Description("UPCOMBILL")]
        UpcomingBilling,
        [Description("RCVVISTR")]
        ReceiveAVisitor,
        [Description("MTHD")]
        Method,
        [Description("SELCOMP")]
        SelectCompany,
        [Description("CNTCTDTLS")]
        ContactDetails,
        [Description("DTLS")]
        Details,
        [Description("SET")]
        Settings,
        [Description("START")]
        Start,
        [Description("EXP")]
        ExpenseInquiry,
        [Description("HLP")]
        Help,
        [Description("WEL")]
        Welcome,
        [Description("MTGROMCAL")]
        MeetingRoomCalendar,
        [Description("INVCAL")]
        InventoryCalendar,
        [Description("ADDRQTISSU")]
        AddRequestIssue,
        [Description("HOM")]
        Home,
        [Description("WRLDKEYPIN")]
        WorlKeyPin,
        [Description("LANG")]
        Language,
        [Description("VEWRQTISSU")]
        ViewRequestIssue,
        [Description("DEBUGDATA")]
        Debug,
        [Description("SCRTY")]
        Security,
        [Description("PREVINV")]
        PreviousInvoices,
        [Description("SELCNTR")]
        SelectCenter,
        [Description("EMLBOX")]
        EmailBox,
        [Description("IMPRTDOCS")]
        ImportantDocuments,
        [Description("ACESSSYSTM")]
        AccessSystemLaunch,
        [Description("TRAIN")]
        TrainingLaunch,
        [Description("DEVSET")]
        DeveloperSettings,
        [Description("SELDEV")]
        SelectDevice,
        [Description("LOGTSK")]
        LogTask,
        [Description("MNGINVNTRY")]
        ManageInventory,
        [Description("ADDCONTACT")]
        AddContact,
        [Description("ADDCOMPANY")]
        AddCompany,
        [Description("EDITCOMPANY")]
        EditCompany,
        [Description("EDTCONTACT")]
        EditContact,
        /// <summary>
        /// VolumeSales sits at position 43, counting Default as 0, and is the last member given a
        /// Description code.
        /// </summary>
        [Description("VOLSALES")]
        VolumeSales,
        /// <summary>
        /// About is 44 and starts the run of members without a Description attribute, so looking up
        /// a DescriptionAttribute on About or any member after it finds none.
        /// </summary>
        About,
        AddContactIntent,
        AddEditBusinessInformation,
        AddEditContacts,
        AddPackage,
        AddService,
        AddVolumeSales,
        AmendAgreementActions,
        AmendAgreementFlow,
        AmendMyProduct,
        BeforeLogInEventId,
        Billing,
        BillingSupport,
        BookingJourney,
        BookTimeOffEvent,
        BusinessLoungeCheckinProcess,
        CentreBanner,
        CentreSelectionLoad,
        CheckInAReservation,
        CompanyDetails,
        CompanyDetailView,
        ContactBribeTec,
        ContactScreenOpen,
        CreditPreviousInvoice,
        CustomerChangeCompany,
        Dashboard,
        DebugInfoV1,
        DeviceTypePicker,
        EditRecurringSale,
        ExpenseInquiryPageVisited,
        GetMeetingRoomCheckinView,
        GlobalSearchPageVisited,
        GlobalSearchResultPageVisited,
        InPlacePipelineRenewalsScreen,
        InventoryCalendarView,
        ItHelp,
        ItTicketing,
        LaunchAccessSystem,
        LaunchDocumentLink,
        LaunchEmail,
        Login,
        LogTaskBookingCorrectionSelect,
        LogTypeCompany,
        MeetingRoomCalendarView,
        MoveWithinBuilding,
        MyActivity,
        NavigateBilling,
        NavigateToPaymentDetailsEvent,
        /// <summary>
        /// None, NoneRootEvent and Unknown are ordinary members with their own nonzero values,
        /// distinct from Default, which is the only member equal to 0.
        /// </summary>
        None,
        NoneRootEvent,
        OpenIntent,
        PaymentAllocation,
        PersonalInfoLogTask,
        PortfolioChangeCenter,
        PreviousInvoiceSearch,
        ProfileLanguageSave,
        RenewalsVoAmendAgreement,
        RequestEarlyTermination,
        ScreenSelectAction,
        SearchCompany,
        SearchInCenters,
        SearchInHome,
        SearchInMyCompanies,
        SellVolume,
        SmartSearch,
        Startup,
        StatusNavigation,
        TapsItTicketingQueues,
        TelemetryAmendAgreement,
        TicketsView,
        TimeAttendanceFlow,
        Unknown,
        UploadAProfileImage,
        UserSettings,
        ViewContacts,
        ViewTimeOff,
        VolumeSalesSubmitSales,
        WelcomeLaunchTrainingMenu,
        /// <summary>
        /// WorldKeyPinsPageLoad is the last member, value 122 (44 for About plus 78 more), so
        /// members added after it leave every existing value unchanged.
        /// </summary>
        WorldKeyPinsPageLoad
    }
}
