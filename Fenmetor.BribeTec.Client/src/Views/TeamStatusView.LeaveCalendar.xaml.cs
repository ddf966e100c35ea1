using Fenmetor.BribeTec.Client.Core.Models;
using Fenmetor.BribeTec.Client.Core.ViewModels;
using Fenmetor.BribeTec.Client.Resources;
using Fenmetor.BribeTec.Client.Resources.Helpers;
using Fenmetor.BribeTec.Client.Components.Models;
using Fenmetor.BribeTec.Common;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Fenmetor.BribeTec.Client.Components;
using Fenmetor.BribeTec.Client.Core.Managers;
using Fenmetor.BribeTec.Client.Core.Providers;
using Fenmetor.BribeTec.Client.Views.Pages;
using XF.CalendarView;
using Fenmetor.BribeTec.Client.Logic.PermissionsOrganizer;
using Fenmetor.BribeTec.Client.Logic.PermissionsOrganizer.Constants;

namespace Fenmetor.BribeTec.Client.Views
{
    /// <summary>
    /// The Team Status page shows a team's leave data for the month
    /// It has 2 components - the status selector and the calendar
    /// </summary>
    public partial class TeamStatusView : BaseContentPage, IView<TeamStatusViewModel>, IDisposableExtended, IDisposable
    {
        /// <summary>
        /// The user has the ability to reset or not the calendar date to the current date
        /// </summary>
        private readonly bool _allowedToRefresh;
        private bool _isLoading;

        /// <summary>
        /// The member information (load from the DB / API) is stored in this collection
        /// </summary>
        protected List<Member> TeamMembersCalendar;

        private PermissionManager _permissionManager;
        private MemberAccessManager _memberAccessManager;
        private PropertyChangedEventHandler _teamSelectorChangedHandler;

        /// <summary>
        /// Creates a new instance of the Team status page
        /// </summary>
        public TeamStatusView()
        {
            this.InitializeComponent();
            _permissionManager = new PermissionManager();

            _ = _permissionManager.LoadPermission(Controller.TeamStatus, Level.Module.Level2.ComplexController.None, Level.Module.Level3.Action.Update);
            // The permission is read once, and the value stays fixed for the lifetime of the page.
            this._allowedToRefresh = _permissionManager.CanAccessAction(Level.Module.Level3.Action.Update);
        }

        /// <summary>
        /// As this page uses a lot of resources (http requests, DB queries) it uses Lazy load & on demand loading
        /// </summary>
        /// <param name="args">Context information about the event</param>
        protected override void OnAppearing(EventArgs args)
        {
            // Because the page navigation works in a navigation stack, the OnAppearing event will be fired even if the application uses the Back button
            // In some cases we want to avoid the re-loading (for example if the member clicked on the Back button - there is no reason to reload the information again)

            if (_isLoading)
            {
                // Only a second OnAppearing with no OnDisappearing in between is skipped, because
                // OnDisappearing resets the flag and the next appearance loads everything again.
                return;
            }
            
            this._isLoading = true;

            _ = this.DependencyService.Resolve<BusyPopupManager>().Show();

            // The old teams and members are dropped so nothing from the previous appearance is
            // shown while loading.
            this.TeamSelector.ItemsSource = null;
            
            this.TeamMembersCalendar = null;

            // A new manager on each appearance makes the delegation list below reflect the current
            // database content.
            _memberAccessManager = new MemberAccessManager();
            try
            {
                // The list of teams the manager can see
                this.TeamSelector.ItemsSource = new LocalDatabaseProvider().Teams(new GetManagerTeamsQuery(App.MemberInformation.ID));
            }
            catch
            {
                DisplayWarningMessage(AppResources.ErrorFailedL);
                // The flag is reset so the next appearance tries again; execution carries on with
                // no teams in the selector.
                this._isLoading = false;
            }

            // Set the member info about the delegation teams
            // Delegation teams are not associated with the logged user

            _memberAccessManager.SetAdministrator(new LocalDatabaseProvider().Delegations(new GetManagerMemberDelegationsQuery(App.MemberInformation.ID)));
            
            // This event is fired when the Team Selector dropdown changes its value
            this.TeamSelector.PropertyChanged -= this._teamSelectorChangedHandler;
            this._teamSelectorChangedHandler = async (sender, e) =>
            {
                if (e.PropertyName == Components.CustomTeamSelector.SelectedItemProperty.PropertyName)
                {
                    this.Calendar.Policies.Clear(false);
                    this.Calendar.DataSource = null;

                    _ = this.DependencyService.Resolve<BusyPopupManager>().Show();

                    // Cleared before the fetch so that a failed fetch leaves no members from the
                    // previous team.
                    this.TeamMembersCalendar = null;

                    try
                    {
                        this.TeamMembersCalendar = await this.DependencyService.Resolve<IMembersProvider>().FetchTeamMembers(this.TeamSelector.SelectedItem.ID);

                        // DataSource was set to null at the top of this handler, so this is
                        // skipped only when something else, such as a month change, filled it
                        // during the fetch.
                        if (this.Calendar.DataSource is null)
                        {
                            // The calendar data source is set ONLY ever time the team selector dropdown changes its value
                            // Because this change happens when the page is opened for the first time, this event is fired
                            await this.SetCalendarDataSource(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day);
                        }
                    }
                    catch
                    {
                        this.Calendar.Policies.Clear(true);
                    }

                    // The catch swallows the failure, so the busy popup is hidden on both the
                    // success and the failure path.
                    _ = this.DependencyService.Resolve<BusyPopupManager>().Hide();
                }
            };
            this.TeamSelector.PropertyChanged += this._teamSelectorChangedHandler;

            this.RegisterForSessionEvents();
        }

        /// <summary>
        /// Set the data to be shown on the calendar depending on the selected team
        /// This method is called the first time when the page is loaded in the application and every time the Team changes
        /// </summary>
        /// <param name="year">The calendar year</param>
        /// <param name="month">The calendar month</param>
        /// <param name="day">The day part of the calendar component - the completed date or -1 if the Calendar month changed</param>
        protected virtual async System.Threading.Tasks.Task SetCalendarDataSource(int year, int month, int day)
        {
            // Because the calendar control does not close the connection to the platform CalendarView (UWP, iOS, Android) every navigation one needs to clear all the events
            this.CleanCalendarItems();

            if (this.TeamMembersCalendar is null)
            {
                return;
            }

            // Select only the team members related to the selected team
            // Filter by user selection
            // Filter by user access
            var memberList = this.ApplyUserFilters(from m in this.TeamMembersCalendar where m.Teams.Any(x => x.TeamId.Equals(this.TeamSelector.SelectedItem.ID)) select m);

            // The explicit TeamMember type in this query inserts a Cast, so any element that is
            // not a TeamMember throws InvalidCastException once the sequence is enumerated.
            var members = from TeamMember tm in memberList
                          select new TeamMemberModel
                          {
                              Id = tm.ID,
                              FullName = tm.FullName
                          };

            // The loader receives a deferred query, so filtering and the member mapping run only
            // when the loader enumerates it.
            this.Calendar.DataSource = new BribeTecLeaveDataLoader(members, year, month);
            
            // This method loads information about leave by month
            // Then the result is stored in the Calendar.DataSource object
            // Another important information is the Leave status color for every day

            await ((CalendarDataLoader)this.Calendar.DataSource).LoadMonthData();

            // Runs after LoadMonthData so the control redraws with the month's leave data and
            // status colours already loaded.
            this.Calendar.ResetDataSource();
        }

        /// <summary>
        /// Clean the items visible in the calendar (Called whenever the calendar is about to change information to show - usually change month)
        /// </summary>
        protected virtual void CleanCalendarItems()
        {
            this.Calendar.Policies.Clear();

            this.Calendar.Grids.Clear();

            this.Calendar.DataSource = null;
        }

        /// <summary>
        /// As this page uses a lot of resources (http requests, DB queries) if the Back button is pushed no refresh is made
        /// </summary>
        protected override void OnDisappearing(EventArgs args)
        {
            // Lets the next OnAppearing reload the page.
            _isLoading = false;
        }

        /// <summary>
        /// This event is raised when the user performs an action on a a day / group of days from the Calendar
        /// The user has the option to record something about the selected period
        /// </summary>
        private async void Calendar_OnDateSelected(TeamMemberModel sender, GridLayout e)
        {
            var details = await this.Calendar.OnDateSelected(sender, e);
            if (details == null)
            {
                return;
            }

            // Only the footer of the first detail entry is shown.
            this.Footer.Content = details.First().GetFooter();
        }

        /// <summary>
        /// This event is raised when the user changes the calendar month / year
        /// Event Args hold - Year - Month (1..12) - Day is -1 because usually no day is selected yet
        /// </summary>
        private async void CalendarFooter_OnPageChanged(object sender, CalendarPageInfo e)
        {
            // Day -1 marks that no day is selected after a page change.
            await this.SetCalendarDataSource(e.Page.Year, e.Page.Month, -1);
        }

        /// <summary>
        /// This event returns arguments about what toolbar button has been clicked
        /// </summary>
        private async void CalendarFooter_OnToolbarClickNotification(object sender, CalendarNotificationEventArgs e)
        {
            switch (e.EventName)
            {
                // EventName carries the button action's numeric value as text, not its name, so
                // the enum is converted to int before the comparison.
                case string eventName when eventName == ((int)CalendarLegendSelector.ButtonActions.RefreshCalendar).ToString():
                    {
                        // Jumps back to the current month with no day selected.
                        await this.SetCalendarDataSource(DateTime.Now.Year, DateTime.Now.Month, -1);
                    }
                    break;
            }
        }

        /// <summary>
        /// The Settings change observer
        /// </summary>
        protected override void OnChanged(object s, Events.SettingsChangedEventArgs ea)
        {
            if (ea.Setting != Settings.BusyPopupVisible)
            {
                return;
            }

            // Only the false case is handled here, so this observer can hide the busy popup but
            // never shows it.
            if (!Convert.ToBoolean(_settingsProvider.GetSetting(Settings.BusyPopupVisible)))
            {
                _ = this.DependencyService.Resolve<BusyPopupManager>().Hide();
            }
        }


        /// <summary>
        /// Apply the filtering by:
        ///      User selection
        ///      Specific team admin if the session user has specific rights            
        /// </summary>
        /// <param name="memberList"></param>
        /// <returns>Filtered items</returns>
        private IOrderedEnumerable<Common.Models.Client.Members.Member> ApplyUserFilters(IEnumerable<Common.Models.Client.Members.Member> memberList)
        {
            // In case a user is logged on and picks a specific delegation
            if (App.MemberInformation != null)
            {
                // Compose a filter based on the competency
                var isMemberAdminOrAbove = _memberAccessManager.PassedSecurityValidations(App.MemberInformation.CompetencyAccessLevel);

                // If the member is admin or above no additional filtering is applied
                if (!isMemberAdminOrAbove)
                {
                    // Otherwise apply a filter to show the users the logged in member is administrator for
                    if (_memberAccessManager.IsAdministrator)
                    {
                        memberList = this.ApplyTeamAdministratorFilters(memberList);
                    }
                    else
                    {// Otherwise simply show only the team where the member belongs
                        // A member who is neither admin nor delegated administrator sees only
                        // their own row.
                        memberList = from member in memberList where member.ID.Equals(App.MemberInformation.ID) select member;
                    }
                }
            }

            // Sorting is done after filtering; OrderBy is stable, so members with the same last
            // name keep their earlier order.
            memberList = from m in memberList orderby m.LastName select m;

            // Cast hands back the same sequence when it already has this element type, so the
            // as-cast still finds the ordered query from the line above and the LastName order is
            // kept.
            return memberList.Cast<Fenmetor.BribeTec.Common.Models.Client.Members.Member>() as IOrderedEnumerable<Common.Models.Client.Members.Member>;
        }

        /// <summary>
        /// A member can have rights to access competency managed teams or even team specific rights
        /// Both cases are covered
        /// </summary>
        /// <param name="members">Complete list of members</param>
        /// <returns>Filtered list of members based on the administrator delegations</returns>
        private IEnumerable<Fenmetor.BribeTec.Common.Models.Client.Members.Member> ApplyTeamAdministratorFilters(
            IEnumerable<Fenmetor.BribeTec.Common.Models.Client.Members.Member> members
        )
        {
            // Get the list of traditional administrator delegations
            var teamAdministratorDelegations = this._memberAccessManager.GetDelegations;

            // Get the list of competency administrator delegations and flatten it - with results from before
            teamAdministratorDelegations = teamAdministratorDelegations.Concat(this._memberAccessManager.GetCompetencyDelegations(members));
            // The logged member is always part of the selection, even with no matching delegation.
            var selection = from member in members where member.ID.Equals(App.MemberInformation.ID) select member;

            // Followed by a simple selection on the desired criteria
            foreach (var admin in teamAdministratorDelegations)
            {
                // Every team of each member is compared with the delegated team.
                var selectionBuffer = from member in members where member.Teams.Any(x => x.TeamId.Equals(admin.TeamID)) select member;
                // Distinct keeps a member from showing twice when they are the logged member or
                // match more than one delegation.
                selection = selection.Concat(selectionBuffer).Distinct();
            }
            members = selection;
            return members;
        }
    }
}
