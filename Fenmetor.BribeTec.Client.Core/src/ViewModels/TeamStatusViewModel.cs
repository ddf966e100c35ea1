/*
 * Shows today's status for the signed-in user's team. The data is sorted by a chosen rule,
 * filtered by a name search, and grouped into Manager, Colleagues and Direct reports. Loading
 * reads the local service first and then the manager service, and each replaces the list only when
 * it returns entries. Entries whose error says no working days were created get their home centre
 * name appended and are listed in a warning dialog. The grouped collection is rebuilt on every
 * read, and changes to the rule, the list or a settled filter raise a change notification for it.
 */
#region Using Directives
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Fenmetor.BribeTec.Client.Core.Common;
using Fenmetor.BribeTec.Client.Services;
using Fenmetor.BribeTec.Common;
using Fenmetor.BribeTec.Common.Data;
using Fenmetor.BribeTec.Common.Helpers;
using Fenmetor.BribeTec.Common.Services;
using Fenmetor.BribeTec.Common.Telemetry;
using Fenmetor.BribeTec.Common.TelemetryEvents;
using Fenmetor.BribeTec.Diagnostics;
using Xamarin.Forms;

using Telemetry = Fenmetor.BribeTec.Diagnostics.Telemetry;

#endregion

namespace Fenmetor.BribeTec.Client.Core.ViewModels
{
	public class TeamStatusViewModel : BaseViewModel
	{
		/// <summary>
		/// Two IApiService instances arrive here: localService is kept privately, and
		/// managerService goes to the base. Loading starts without being awaited, and its task is
		/// kept in Initialized.
		/// </summary>
		public TeamStatusViewModel(INavigationService navigationService, INavigationStore navigationStore, IApiService localService, IApiService managerService, IToastMessageHelper toastMessageHelper, ITranslator translator, ITelemetryService telemetryService, IDialogService dialogService) : base(navigationService, navigationStore, managerService, toastMessageHelper, translator, telemetryService, dialogService)
		{
			Title = Translator.Translate("MyTeamStatus");
			Category = CategoryType.CatalogCategories;
			this._localService = localService;

			SortingRules = new ObservableCollection<SortingRule<EmployeeStatus>>(GetSortingRules());
			// GetSortingRules always contains an entry named exactly "Status", so First finds a
			// match.
			SelectedSortingRule = SortingRules.First(s => s.Name == "Status");
			Initialized = LoadDataAsync();
		}


		public override TelemetryEventId TelemetryEventId => TelemetryEventId.TeamStatusScreen;
		public override TelemetryRootEventId TelemetryRootEventId => TelemetryRootEventId.BookTimeOffEvent;

		public ObservableCollection<SortingRule<EmployeeStatus>> SortingRules
		{
			get => _sortingRules;
			set => SetProperty(ref _sortingRules, value);
		}

		public SortingRule<EmployeeStatus> SelectedSortingRule
		{
			get => _selectedSortingRule;

			set
			{
				SetProperty(ref _selectedSortingRule, value);
				// The grouped-list notification is raised even when SetProperty reports no change,
				// so reselecting the same rule still re-sorts.
				OnPropertyChanged(nameof(GroupedAndFilteredEmployeeStatuses));
			}
		}

		public string Filter
		{
			get => _filter;
			set
			{
				SetProperty(ref _filter, value);
				// The delay task is not awaited, so each keystroke starts its own timer, and only
				// a timer whose captured text still matches raises the refresh.
				DelayedSearch();
			}
		}

		public List<EmployeeStatus> EmployeeStatuses
		{
			get => _employeeStatuses;
			set
			{
				// Notifications go out only when a different list reference is assigned.
				if (SetProperty(ref _employeeStatuses, value))
				{
					OnPropertyChanged(nameof(GroupedAndFilteredEmployeeStatuses));
					OnPropertyChanged(nameof(HasTeamMembers));
				}
			}
		}

		public ObservableCollection<ListGroup<EmployeeStatus>> GroupedAndFilteredEmployeeStatuses => GroupAndFilterEmployeeStatuses(_employeeStatuses);

		/// <summary>
		/// The command is created lazily and can execute only while not busy. SetIsBusy calls
		/// ChangeCanExecute so bound controls update.
		/// </summary>
		public Command LoadDataCommand => _loadDataCommand ?? (_loadDataCommand = new Command(async () => await LoadDataAsync().ConfigureAwait(false), () => !IsBusy));

		public bool HasTeamMembers =>EmployeeStatuses == null || !EmployeeStatuses.Any();

		internal Task Initialized { get; set; }

		protected override async Task SetIsBusy(bool busy)
		{
			// The work is queued to the main thread, so the returned task completes once it is
			// queued, not when the busy state has changed.
			Device.BeginInvokeOnMainThread(async () =>
			{
				await base.SetIsBusy(busy);
				LoadDataCommand?.ChangeCanExecute();
			});
		}

		private async Task LoadDataAsync()
		{

			try
			{
				await SetIsBusy(true).ConfigureAwait(false);

				// Local data is read first so that something can be shown early. A failure here is
				// only tracked, with no dialog, and an empty result leaves the current list
				// unchanged.
				var employeeStatuses = await _localService.GetUserTeamStatus(DateTime.Today).ConfigureAwait(false);
				if (employeeStatuses?.Any() == true)
				{
					EmployeeStatuses = employeeStatuses.ToList();
				}

			}
			catch (Exception e)
			{
				Telemetry.TrackError(e);
			}

			try
			{
				// A null or empty server result keeps whatever the local service supplied.
				var result = await ManagerService.GetUserTeamStatus(DateTime.Today).ConfigureAwait(false);

				if (result != null && result.Any())
				{
					EmployeeStatuses = result.ToList();
				}

				// Errors are matched by substring, and each match triggers its own sequential
				// centre lookup. If a lookup returns null, reading Name throws, and the generic
				// error dialog below is shown instead of the warning.
				var noWorkingDaysConfiguredErrors = result?.Where(k =>
						!string.IsNullOrWhiteSpace(k.DataError) && k.DataError.Contains("no working days created"))
					.ToList();

				if (noWorkingDaysConfiguredErrors is { } && noWorkingDaysConfiguredErrors.Any())
				{
					foreach (var errorItem in noWorkingDaysConfiguredErrors)
					{
						var centre = await ManagerService.GetCentreLocation(errorItem.EmployeeDetails?.HomeCentreId)
							.ConfigureAwait(false);
						errorItem.DataError = $"{errorItem.DataError} {centre.Name}";
					}

					// The message is the warning text, a blank line, a space, then one line per
					// employee as "Name: error centre".
					await DialogService.DisplayMessage(Translator.Translate(Client.Resources.AppResources.LblWarning),
						Translator.Translate("TeamStatusWarningText") + Environment.NewLine + Environment.NewLine + " " +
						                                              string.Join(Environment.NewLine,
							                                              noWorkingDaysConfiguredErrors.Select(k =>
								                                              k.EmployeeDetails?.Name + ": " +
								                                              k.DataError)),  Translator.Translate(Client.Resources.AppResources.Ok))
						.ConfigureAwait(false);
				}

			}
			catch (Exception e)
			{
				Telemetry.TrackError(e);

				// Any failure in this block, including in the warning dialog, ends here, and the
				// list loaded so far stays in place.
				await DialogService.DisplayMessage(Translator.Translate("ErrorLabel"), Translator.Translate("LblErrorTeamStatus"), Translator.Translate("Ok")).ConfigureAwait(false);
			}
			finally
			{
				// Runs on success and on failure, so the busy flag is always cleared and
				// LoadDataCommand is enabled again.
				await SetIsBusy(false).ConfigureAwait(false);
			}
		}

		private async Task DelayedSearch()
		{
			// String == compares contents. For example, typing "an" then "ann" within 500 ms makes
			// the first timer see "ann" and skip, so only the second timer refreshes.
			var filterBefore = Filter;

			await Task.Delay(FilterWaitPeriod).ConfigureAwait(false);

			// if after 500 ms the reference hasn't changed, it means the search doesn't have new characters
			// executing the search
			if (filterBefore == Filter)
			{
				OnPropertyChanged(nameof(GroupedAndFilteredEmployeeStatuses));
			}
		}

		/// <summary>
		/// The stored list is sorted in place on every read, using the selected rule or else the
		/// Status rule. Filtering and grouping then keep that order.
		/// </summary>
		private ObservableCollection<ListGroup<EmployeeStatus>> GroupAndFilterEmployeeStatuses(List<EmployeeStatus> employeeStatuses)
		{
			// sorting the data
			EmployeeStatuses.Sort(_selectedSortingRule?.Rule ?? GetSortingRules().First(item => item.Name.Contains("Status")).Rule);

			// group-by: "Manager", "Colleagues" and "Direct Reports"
			ObservableCollection<ListGroup<EmployeeStatus>> results = new ObservableCollection<ListGroup<EmployeeStatus>>();

			// apply the filter -> search bar
			// we need to apply the filter only when the employee statuses are set, otherwise the filter won't work
			if (employeeStatuses != null)
			{
				ListGroup<EmployeeStatus> managerList = new ListGroup<EmployeeStatus>("Manager", "M");
				ListGroup<EmployeeStatus> colleaguesList = new ListGroup<EmployeeStatus>("Colleagues", "C");
				ListGroup<EmployeeStatus> directReportsList = new ListGroup<EmployeeStatus>("Direct reports", "DR");

				// we set the filtered employeeList
				var filteredEmployeeStatuses = !string.IsNullOrWhiteSpace(_filter)
					? employeeStatuses?.Where(x => x.EmployeeDetails?.Name?.ToLowerInvariant().Contains(Filter?.ToLowerInvariant()) == true)
						.ToList()
					: employeeStatuses;

				// The name filter ignores case, and entries without a name drop out while a filter
				// is set. The signed-in user is excluded by matching EmployeeNumber to the user's
				// EmployeeId.
				foreach (var employeeStatus in filteredEmployeeStatuses.Where(item => item.EmployeeNumber != ManagerService?.User?.EmployeeId))
				{
					// A position of "manager" or "direct reports" is matched regardless of case.
					// Any other position, including null, goes to colleagues.
					switch (employeeStatus?.Position?.ToLowerInvariant())
					{
						case "manager":
							managerList.Add(employeeStatus);
							break;
						case "direct reports":
							directReportsList.Add(employeeStatus);
							break;
						default:
							colleaguesList.Add(employeeStatus);
							break;
					}
				}

				// Empty groups are left out, and the rest always appear in the order Manager,
				// Colleagues, Direct reports.
				if (managerList.Count > 0)
				{
					results.Add(managerList);
				}

				if (colleaguesList.Count > 0)
				{
					results.Add(colleaguesList);
				}

				if (directReportsList.Count > 0)
				{
					results.Add(directReportsList);
				}
			}

			return results;
		}

		/// <summary>
		/// Gets a list of available sorting rule objects defined by name and sorting rule
		/// </summary>
		private List<SortingRule<EmployeeStatus>> GetSortingRules() => new List<SortingRule<EmployeeStatus>>
		{
			new SortingRule<EmployeeStatus>
			{
				// "Name" and "Status" are untranslated, while the centre rule's name is
				// translated. The constructor finds "Status" by exact name, but the fallback in
				// GroupAndFilterEmployeeStatuses uses Contains.
				Name = "Name",
				Rule = EmployeeStatus.SortByEmployeeName
			},
			new SortingRule<EmployeeStatus>
			{
				Name = "Status",
				Rule = EmployeeStatus.SortByEmployeeStatus
			},
			new SortingRule<EmployeeStatus>
			{
				Name = Translator.Translate("Centre"),
				Rule = EmployeeStatus.SortByCentre
			},
		};

		/// <summary>
		/// The delay is in milliseconds and is passed to Task.Delay in DelayedSearch.
		/// </summary>
		private const int FilterWaitPeriod = 500;

		private readonly IApiService _localService;
		/// <summary>
		/// Starts as an empty list, so the grouped view can be read before any load finishes.
		/// </summary>
		private List<EmployeeStatus> _employeeStatuses = new List<EmployeeStatus>();
		private string _filter;
		private ObservableCollection<SortingRule<EmployeeStatus>> _sortingRules = new ObservableCollection<SortingRule<EmployeeStatus>>();
		private SortingRule<EmployeeStatus> _selectedSortingRule;
		private Command _loadDataCommand;
	}
}
