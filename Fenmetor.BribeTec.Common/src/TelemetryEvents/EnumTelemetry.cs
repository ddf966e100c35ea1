/*
 * Defines four enums that name the parts of a telemetry event: the application, the action taken,
 * the area of the app, and the screen or dialog involved. Many members carry a
 * System.ComponentModel Description attribute whose string is that member's short code. The later
 * members of each enum have no such attribute, so a code read from the attribute exists only for
 * the earlier members. Values are implicit, starting at zero in declaration order, so each member
 * has two separate identities, its number and its code. Some code strings recur across enums, such
 * as THU in both TelemetryApplication and TelemetryArea.
 */
using System.ComponentModel;

namespace Fenmetor.BribeTec.Common.TelemetryEvents
{
    /// <summary>
    /// Each Description attribute holds the short code for its value. Members are numbered by their
    /// position, so inserting one changes the number of every member after it.
    /// </summary>
    public enum TelemetryApplication
    {
        /// <summary>
        /// TeamHub is value 0, so default(TelemetryApplication), like any unassigned field of this
        /// type, reads as TeamHub.
        /// </summary>
        [Description("THU")]
        TeamHub,
        /// <summary>
        /// FWPOsTeamMobile is value 1 and has no Description attribute, so a lookup of
        /// DescriptionAttribute on it finds nothing and it has no short code to send.
        /// </summary>
        FWPOsTeamMobile
    }

    /// <summary>
    /// These codes name actions. CRDT, SELCOMP, RPTISSU, SBMTRQT and RQTWRLDKEYPIN also appear as
    /// codes in TelemetryEventId, so a code alone does not show which enum it came from.
    /// </summary>
    public enum TelemetryActionId 
    {
        /// <summary>
        /// Add is value 0 and therefore the value of an uninitialised TelemetryActionId.
        /// </summary>
        [Description("ADD")]
        Add,
        
        [Description("COMNTADD")]
        CommentAdd,
        
        /// <summary>
        /// ADDCNTCT is also the code of TelemetryEventId.AddContact, so this is one more shared
        /// code besides the five listed above.
        /// </summary>
        [Description("ADDCNTCT")]
        AddContact,
        
        [Description("CHNGLANG")]
        ChangeLanguage,
        
        [Description("CHKIN")]
        CheckIn,
        
        [Description("CHKOUT")]
        CheckOut,
        
        [Description("CRDT")]
        Credit,
        
        [Description("DEL")]
        Delete,
        
        /// <summary>
        /// SBMT is a prefix of SBMTISSU, SBMTRQT and SBMTTCKT, so any code matching must compare
        /// whole strings; a prefix test for SBMT would also catch those three.
        /// </summary>
        [Description("SBMT")]
        Submit,
        
        [Description("VEW")]
        View,
        
        /// <summary>
        /// SubmitIssue (SBMTISSU) and ReportIssue (RPTISSU) are separate actions with separate
        /// codes, and only RPTISSU also appears among the event codes.
        /// </summary>
        [Description("SBMTISSU")]
        SubmitIssue,

        [Description("SBMTRQT")]
        SubmitRequest,

        [Description("SENDPAYEML")]
        SendPaymentEmail,

        [Description("SENDFDB")]
        SendFeedback,

        /// <summary>
        /// SENDEMLTOCSTMR and SENDEMLTOME share the SENDEMLTO stem, so only the full code tells the
        /// two email actions apart.
        /// </summary>
        [Description("SENDEMLTOCSTMR")]
        SendEmailToCustomer,

        [Description("SENDEMLTOME")]
        SendEmailToMe,

        /// <summary>
        /// Select and SelectCompany use unrelated abbreviations, SLCT and SELCOMP, so a code cannot
        /// be derived from a member name by a fixed rule.
        /// </summary>
        [Description("SLCT")]
        Select,

        [Description("SELCOMP")]
        SelectCompany,

        [Description("TXTSRC")]
        TextSearch,
        
        [Description("LGOUT")]
        Logout,

        /// <summary>
        /// RequestWorldKeyPin is value 20, and its code matches
        /// TelemetryEventId.RequestWorldKeyPin. The later Worldkey member has no code at all.
        /// </summary>
        [Description("RQTWRLDKEYPIN")]
        RequestWorldKeyPin,

        [Description("LGIN")]
        Login,

        /// <summary>
        /// RequestPricing, value 22, has code RQTPRCNG, whereas RequestPricingAmendAgreement
        /// further down has no Description.
        /// </summary>
        [Description("RQTPRCNG")]
        RequestPricing,

        /// <summary>
        /// LoadDetails and LoadDetailsMeetingRoom have codes that differ by one letter; keep them
        /// apart when editing.
        /// </summary>
        [Description("LADDTLS")]
        LoadDetails,

        /// <summary>
        /// LAUNCH is a prefix of LAUNCHFORM and LAUNCHELOCKINFO, which again calls for whole-string
        /// comparison of codes.
        /// </summary>
        [Description("LAUNCH")]
        Launch,

        [Description("EDT")]
        Edit,
        
        [Description("RPTISSU")]
        ReportIssue,

        /// <summary>
        /// LoadDetailsMeetingRoom is value 27, four places after LoadDetails at 23.
        /// </summary>
        [Description("LDDTLS")]
        LoadDetailsMeetingRoom,

        [Description("FILEUPL")]
        FileUpload,

        [Description("SBMTTCKT")]
        SubmitTicket,

        [Description("LAUNCHFORM")]
        LaunchForm,

        /// <summary>
        /// LaunchELockInfo, value 31, is the last action with a Description; every member from
        /// AddFile onward has none.
        /// </summary>
        [Description("LAUNCHELOCKINFO")]
        LaunchELockInfo,

        /// <summary>
        /// The members without codes run from AddFile at 32 to Worldkey at 48.
        /// TelemetryEventId.AddFile has the code ADDFILE, but this AddFile has none.
        /// </summary>
        AddFile,

        External,

        ExternalUrlELockInfo,

        ExternalUrlIcrSurvey,

        Get,

        Post,

        Put,

        RequestPricingAmendAgreement,

        Search,

        /// <summary>
        /// SelectCenter here has no code, while TelemetryEventId.SelectCenter carries SELCNTR.
        /// </summary>
        SelectCenter,

        SendFeedbackGlobalSearch,

        Ui,

        UiMeetingRoom,

        UpdateCrm,

        UpdateService,

        ViewDocument,

        /// <summary>
        /// Worldkey is the last member, value 48. A member appended after it leaves every existing
        /// number unchanged, unlike a member inserted earlier.
        /// </summary>
        Worldkey

    }
    
    /// <summary>
    /// Area codes group events by section of the app.
    /// </summary>
    public enum TelemetryArea
    {
        /// <summary>
        /// TeamHubGeneral is value 0, so default(TelemetryArea) is TeamHubGeneral, not Default.
        /// </summary>
        [Description("THU")]
        TeamHubGeneral,

        [Description("WEL")]
        Welcome,

        [Description("COM")]
        Company,

        [Description("CEN")]
        Center,
        
        [Description("PER")]
        Personal,

        [Description("SET")]
        Settings,

        [Description("OTH")]
        Other,

        /// <summary>
        /// Default has an empty code, which leaves the area unset.
        /// </summary>
        [Description("")]
        Default,

        /// <summary>
        /// Default sits at value 7, between Other at 6 and Help at 8, so Default is not the zero
        /// value of this enum.
        /// </summary>
        [Description("HLP")]
        Help,

        /// <summary>
        /// Start, value 9, is the last area with a Description; ClientPortal at 10 through TitanApi
        /// at 22 have none.
        /// </summary>
        [Description("START")]
        Start,

        ClientPortal,

        Collaboration,

        CollaborationCoaching,

        Directory,

        Documents,

        Education,

        Essentials,

        ImproveOurOffering,

        /// <summary>
        /// NotSet, value 18, has no attribute, while Default has one with an empty string. An
        /// attribute lookup therefore yields an empty string for Default and nothing for NotSet.
        /// </summary>
        NotSet,

        SelfService,

        Services,

        ServicesProactiveCare,

        TitanApi
    }

	/// <summary>
	/// Event codes name screens and dialogs. Every code here is distinct, so keep new ones unique
	/// within this enum.
	/// </summary>
	public enum TelemetryEventId
	{
        /// <summary>
        /// Default has an empty code and stands for no particular event.
        /// </summary>
        [Description("")]
        Default,

        /// <summary>
        /// Default above is value 0, so AddContact is 1 and default(TelemetryEventId) is Default.
        /// </summary>
        [Description("ADDCNTCT")]
        AddContact,

        [Description("FILEDESC")]
        FileDescription,

        [Description("FILECNFRM")]
        FileConfirmation,

        [Description("ADDFILE")]
        AddFile,

        [Description("CNFRMRENWL")]
        ConfirmRenewal,

        [Description("AMNDRCENTRNEWL")]
        AmendRecentRenewal,

        [Description("AMNDUPCOMRNEWLPRC")]
        AmendUpcomingRenewalPrice,

        [Description("AMNDUPCOMRNEWL")]
        AmendUpcomingRenewal,

        [Description("CHNGPROD")]
        ChangeProduct,

        [Description("MOVOTHRCEN")]
        MoveToAnotherCenter,

        [Description("SELCNTR")]
        SelectCenter,

        [Description("MOVTHISCEN")]
        MoveWithinThisCenter,

        [Description("PRWAGRMT")]
        PreviewAgreement,

        [Description("RNEWRCNTTERM")]
        RenewRecentTermination,

        [Description("CNFRMPRCNG")]
        ConfirmPricing,

        [Description("RQSTERLYTERMRSN")]
        RequestToEarlyTerminationReason,

        /// <summary>
        /// RQSTERLYTERM is a prefix of both RQSTERLYTERMRSN and RQSTERLYTERMSMRY, so matching by
        /// prefix would confuse these three events.
        /// </summary>
        [Description("RQSTERLYTERM")]
        RequestToEarlyTermination,

        [Description("RQSTERLYTERMSMRY")]
        RequestToEarlyTerminationSummary,

        [Description("SLCTINVNTRY")]
        SelectInventory,

        [Description("SLCTEMP")]
        SelectEmployee,

        [Description("TRMTIER")]
        TermTier,

        [Description("UPGRDDWNGRDPROD")]
        UpgradeDowngradeProduct,

        [Description("USRCNFRM")]
        UserConfirmation,

        [Description("BKTIMOFF")]
        BookTimeOff,

        [Description("CNFRMEDTPRKNG")]
        ConfirmEditParking,

        [Description("CNFRMADDPRKNG")]
        ConfirmAddParking,

        [Description("ADDPRKNG")]
        AddParking,

        [Description("SLCTBK")]
        SelectBooking,

        [Description("ADDONEOFFBILL")]
        AddOneOffBillingItem,

        [Description("EDITONEOFFBILL")]
        EditOneOffBillingItem,

        [Description("SLCTPRKNG")]
        SelectParking,

        [Description("CNFRMDSCRDCHNG")]
        ConfirmDiscardChanges,

        /// <summary>
        /// The name CreditPreviousBilling uses the same CRDT code as the Credit action.
        /// </summary>
        [Description("CRDT")]
        CreditPreviousBilling,

        /// <summary>
        /// DTLS also ends BKDTLS, MBSHPDTLS, LNGEBKDTLS and PAYDTLS, so a suffix or substring match
        /// on it would catch those events too.
        /// </summary>
        [Description("DTLS")]
        Details,

        [Description("ADDRCRBILL")]
        AddRecurringBillingItem,

        [Description("FLTROPT")]
        FilterOptions,

        [Description("CNFRMCNCLPRDCT")]
        ConfirmCancelProduct,

        [Description("CNFRMDELSERV")]
        ConfirmDeleteService,

        [Description("BKDTLS")]
        BookingDetails,

        [Description("CNFRMBKCHCKIN")]
        ConfirmBookingCheckin,

        [Description("CNFRMBKCHCKOUT")]
        ConfirmBookingCheckout,

        [Description("MTNGRM")]
        MeetingRoom,

        [Description("CNFRMCHCKINLONGE")]
        ConfirmCheckinLounge,

        [Description("CNFRMCHCKOUTLONGE")]
        ConfirmCheckoutLounge,

        [Description("LNGEBKDTLS")]
        LoungeBookingDetails,

        [Description("MBSHPDTLS")]
        MembershipDetails,

        [Description("BUSLNGE")]
        BusinessLounge,

        [Description("FLTRCEN")]
        FilterCenter,

        [Description("SELCNTCT")]
        SelectContact,

        [Description("FLTRCOM")]
        FilterCompany,

        [Description("SELCOMP")]
        SelectCompany,

        [Description("DEVSET")]
        DeveloperSettings,

        [Description("SELDEV")]
        SelectDevice,

        [Description("FLTRCAL")]
        FilterCalendar,

        [Description("GUIDE")]
        Guide,

        [Description("CNFRMEML")]
        ConfirmEmail,

        /// <summary>
        /// The name ConfirmCredit carries a longer code than the name suggests; match by the code,
        /// not the name.
        /// </summary>
        [Description("CNFRMPRVINVCRDT")]
        ConfirmCredit,

        [Description("CRDTHSTRY")]
        CreditHistory,

        [Description("FLTRDTE")]
        FilterDate,

        [Description("FLTRDOC")]
        FilterDocuments,

        [Description("CNFRMEDTSERV")]
        ConfirmEditService,

        [Description("FLTRMTGRROM")]
        FilterMeetingRoom,

        /// <summary>
        /// CNFRM is a prefix of many codes here, such as CNFRMEML and CNFRMPRCNG, so Confirm can
        /// only be matched by its exact code.
        /// </summary>
        [Description("CNFRM")]
        Confirm,

        [Description("HOM")]
        Home,

        [Description("TCKTSBMT")]
        TicketSubmitted,

        [Description("TCKTCNFRM")]
        TicketConfirmation,

        [Description("TCKTDSC")]
        TicketDescription,

        [Description("RPTISSU")]
        ReportIssue,
        
        [Description("SBMTRQT")]
        SubmitRequest,
        
        [Description("LOGTCKT")]
        LogTicket,

        /// <summary>
        /// MYSTATUS and MYTMSTATUS differ only by TM, which separates MyStatus from MyTeamStatus.
        /// </summary>
        [Description("MYSTATUS")]
        MyStatus,

        [Description("PAYDTLS")]
        PaymentDetails,

        [Description("MYTMSTATUS")]
        MyTeamStatus,

        [Description("VWTIMOFF")]
        ViewTimeOff,

        [Description("VWWRLDKEYPIN")]
        ViewWorldKeyPin,

        [Description("RQTWRLDKEYPIN")]
        RequestWorldKeyPin,

        [Description("CNFRMADDEML")]
        ConfirmAddEmail,

        [Description("CNFRMEDTEML")]
        ConfirmEditEmail,

        [Description("CNFRMADDSUPLR")]
        ConfirmAddSupplier,

        [Description("CNFRMCNCLOFFCE")]
        ConfirmCancelOffice,

        [Description("RQSTFULLCNCL")]
        RequestFullCancelation,
        
        [Description("CNFRMADDEMLCEN")]
        ConfirmAddEmailCenter,
        
        [Description("SLCTAGRMT")]
        SelectAgreement,

        [Description("PAYALLOC")]
        PayAllocation,
                
        /// <summary>
        /// Each file-upload event appends FILEUPL to its parent's code: PAYALLOC becomes
        /// PAYALLOCFILEUPL, and the same holds for RQSTRETTRAN, BOOKCRCT, SETTAXEXMPT and NUMOCCPT.
        /// </summary>
        [Description("PAYALLOCFILEUPL")]
        PayAllocationFileUpload,
                
        [Description("RQSTRETTRAN")]
        RequestRetainer,
                
        [Description("RQSTRETTRANFILEUPL")]
        RequestRetainerFileUpload,
                
        [Description("BOOKCRCT")]
        BookingCorrection,
                
        [Description("BOOKCRCTFILEUPL")]
        BookingCorrectionFileUpload,
                
        [Description("SETTAXEXMPT")]
        SetUpTaxExemptions,
                
        [Description("SETTAXEXMPTFILEUPL")]
        SetUpTaxExemptionsFileUpload,

        [Description("MNGCMNMTNGROOM")]
        ManageCommunityMeetingRoom,

        [Description("MNGPRKNG")]
        ManageParking,

        [Description("MNGWELSUITE")]
        ManageWelcomeSuite,

        [Description("NUMOCCPT")]
        NumberOfOccupants,

        [Description("NUMOCCPTFILEUPL")]
        NumberOfOccupantsFileUpload,
        
        [Description("ADRS")]
        Address,

        [Description("DTPCKR")]
        DatePicker,

        [Description("EDTCOMPCNFRM")]
        EditCompanyConfirmation,

		/// <summary>
		/// CNTCT also occurs inside ADDCNTCT and SELCNTCT, so Contacts needs exact matching as
		/// well.
		/// </summary>
		[Description("CNTCT")]
		Contacts,

        [Description("NTCAGRMT")]
        NoticeAgreement,


        [Description("ADDVOLSALE")]
        AddVolumeSale,

        [Description("EDTVOLSALE")]
        EditVolumeSale,
        
        /// <summary>
        /// The member is ReviewVolumeSale but its code is only REVIEW.
        /// </summary>
        [Description("REVIEW")]
        ReviewVolumeSale,


        // Breaks
        [Description("MEALRMNDR")]
        MealBreakReminder,

        /// <summary>
        /// Notice and reminder are separate events for the same meal break.
        /// </summary>
        [Description("MEALNOTICE")]
        MealBreakNotice,

        /// <summary>
        /// MyActivity is the last event with a Description; every member after it has none.
        /// </summary>
        [Description("MYACTIVITY")]
        MyActivity,

        /// <summary>
        /// AddCommentBooking is the first member without a code. Such members still take the next
        /// sequential values after MyActivity.
        /// </summary>
        AddCommentBooking,

        AddCompanyAddressView,

        AddCompanyContactView,

        AddContactConfirmation,

        AddFileDocumentVisited,

        AmendAgreementDialog,

        AmendAgreementMoveToAnotherCentreDetailView,

        AmendAgreementMoveToAnotherCentrePickerView,

        AmendApartmentUserConfirmationDialogVisited,

        AmendRecentRenewalCrmEvent,

        AmendRecentRenewalJourney,

        AmendUpcomingRenewalJourney,

        AmendUpcomingRenewalScreen,

        AmendUpcomingRenewalViewed,

        BillingItemEditDialog,

        BillingLeavePageWithoutSavingDialog,

        BookingNoTrack,

        BookTimeOffScreen,

        BusinessLoungeBookingDetailsView,

        BusinessLoungeCheckInConfirmationView,

        BusinessLoungeCheckOut,

        BusinessLoungeMembershipDetails,

        BusinessLoungeSubmitCheckOut,

        CentrePicker,

        CentreSelectionPageLoad,

        ChangeOfProduct,

        CollectPayments,

        CompanyAddressViewed,

        CompanyBillingAddressViewed,

        CompanyDetailsViewed,

        ContactDetailsScreenOpen,

        CustomerPickerViewModel,

        CustomerTypeFilter,

        DCreditLineItemDialog,

        DeleteActivityDialogOpen,

        EarlyTermination,

        EditRecurringBillingItem,

        ExpenseInquiryConfirmationVisited,

        FilterApplyInventoryCalendarButton,

        FilterApplyMeetingRoomButton,

        FullCancellation,

        ItTicketingConfirmation,

        ItTicketingConfirmationMessage,

        ItTicketingDescription,

        LogTaskBookingCorrectionAddFileAction,

        LogTaskBookingCorrectionSubmitAction,

        MoveToOtherCentre,

        NavigateBillingAddCard,

        NewNoticeAgreement_Loaded,

        /// <summary>
        /// None here and Unset further down have no code, unlike Default, whose code is an empty
        /// string; the three are distinct values.
        /// </summary>
        None,

        OpenDateFilter,

        OpenDocumentsAndEmailFilters,

        OpenFiltersForCentreSearch,

        PaymentAllocationProofSent,

        PaymentAllocationUploadFile,

        RecordGotBookingLookup,

        RecurringSubmittedActionEmailDialogShown,

        RenewRecentTerminationViewed,

        RequestEarlyTermination,

        RequestPricingAmendAgreement,

        RetentionMoveVM_Loaded,

        ScreenMainPage,

        ScreenSelectAction,

        ScreenThirdPartyBookingDetails,

        SearchNewParkingBooking,

        SelectDateDialogOpenOnMainScreen,

        SelectServiceOrProduct,

        SelectUserPage,

        ServiceCatalogueList,

        SetupTaxExemptionsFileUploadTapped,

        SetupTaxExemptionsSubmitTapped,

        SubmitChangeProduct,

        SubmitRetainerTransferRequestFileUploadTapped,

        SubmitRetainerTransferRequestSubmitTapped,

        TeamStatusScreen,

        TelemetryAmendAgreementSelectInventory,

        TrackMeetingRoomCheckinButtonClick,

        TrackMeetingRoomCheckinViewNavigation,

        TrackMeetingRoomCheckoutButtonClick,

        Unset,

        UpcomingBilling,

        UpcomingBillingDeleteFullCancellationPopupShown,

        UpcomingBillingDeleteItemPopupShown,

        UpgradeDowngradeProductEvent,

        VCreditPreviousInvoice,

        ViewBusinessLoungeVisits,

        ViewCustomerBookings,

        ViewEarlyTermination,

        ViewedItTicketingReportIssue,

        ViewedItTicketingSubmitRequest,

        ViewedItTicketingSubmitRequestFormFiller,

        ViewEmailsDialogOneOffBilling,

        ViewOneOffBilling,

        ViewTermTierPricesEvent,

        ViewTimeOffLoad,

        /// <summary>
        /// VolumeSalesReview is the last member and has no code, while ReviewVolumeSale above
        /// carries REVIEW.
        /// </summary>
        VolumeSalesReview
	}
}
