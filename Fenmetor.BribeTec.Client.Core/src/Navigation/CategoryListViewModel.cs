/*
 * Backs the navigation menu. It builds grouped menu entries from the data store's access rights
 * plus fixed settings entries, tracks which entry is highlighted, and turns a selection into
 * navigation. Selecting goes through the SelectedItem setter, whose PropertyChanged event reaches
 * CategoryList_PropertyChanged and then ChangeCategoryAsync. The backing field is then reset to
 * null without a notification. Other view models drive the menu through messaging-center messages
 * that either rebuild the entries or select a category by title.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;
using Fenmetor.BribeTec.Client.Core.Common;
using Fenmetor.BribeTec.Client.Core.Extensions;
using Fenmetor.BribeTec.Client.Core.ViewModels;
using Fenmetor.BribeTec.Client.Core.ViewModels.Settings;
using Fenmetor.BribeTec.Client.Services;
using Fenmetor.BribeTec.Client.ViewModels.Settings;
using Fenmetor.BribeTec.Common;
using Fenmetor.BribeTec.Common.Data;
using Fenmetor.BribeTec.Common.Exceptions;
using Fenmetor.BribeTec.Common.Helpers;
using Fenmetor.BribeTec.Common.Services;
using Fenmetor.BribeTec.Common.Telemetry;
using Fenmetor.BribeTec.Common.TelemetryEvents;
using Fenmetor.BribeTec.Diagnostics.Events;

namespace Fenmetor.BribeTec.Client.Core.Navigation
{
	/// <summary>
	/// CategoryListViewModel
	/// </summary>
	public class CategoryListViewModel : BaseViewModel
	{
		readonly IAuthorizationService _authorizationService;
		readonly ISettingsService _settingsService;
		NavigationCategory _selectedItem;
		string _currentCategory;
		UserInfo _profile;

		public CategoryListViewModel(IAuthorizationService authorizationService,
																 IDialogService dialogService,
																 INavigationService navigationService,
																 INavigationStore navigationStore,
																 ISettingsService settingsService,
																 IToastMessageHelper toastMessageHelper,
																 ITranslator translatorService,
																 ITelemetryService telemetryService
			)
			: base(navigationService, navigationStore, authorizationService as IApiService, toastMessageHelper, translatorService, telemetryService, dialogService)
		{
			_authorizationService = authorizationService;
			_settingsService = settingsService;
			// Started without awaiting. Its part before the first await assigns MenuItems with the
			// Home group, which DefaultMenuItem needs when SetSelectedItem runs below.
			_ = RefreshMenuItemsListAsync();

			MessagingCenter.Subscribe<SettingsViewModel>(this, "UpdateMenuItems", (settings) =>
			{
				// Raised after the rebuild has replaced MenuItems, so the new collection is
				// announced.
				_ = RefreshMenuItemsListAsync();
				OnPropertyChanged(nameof(MenuItems));
			});

			MessagingCenter.Subscribe<HomePageViewModel, string>(this, "SetSelectedCategory", (sender, e) =>
			{
				// The message carries a category title, and a title not found in MenuItems leaves
				// the selection null.
				ExecuteChangeCategoryCommand(e);
			});

			ChangeCategoryCommand = new Command<string>((title) => ExecuteChangeCategoryCommand(title));

			// Assigned before the PropertyChanged handler is attached, so the start selection
			// highlights an entry without navigating.
			SelectedItem = SetSelectedItem();

			PropertyChanged += CategoryList_PropertyChanged;

			_ = _authorizationService.GetCurrentlySignedInUserDetailsAsync().ContinueWith(task => Profile = task.Result);

			SettingsItemSelected = new Command<string>(async (title) =>
			{
				switch (title)
				{
					case "Settings":
						// Setting the property raises PropertyChanged, which runs category
						// navigation for the Settings entry through the handler.
						SelectedItem = SettingsItems.FirstOrDefault(x => x.Title == "Settings");
						_selectedItem = null; // Don't remove this line as it will cause the navigation to break
						return;
					case "Log Out":
					// Log Out and any other title fall through to the sign-out confirmation.
					default:
						await SignOutFromApplication().ConfigureAwait(false);
						break;
				}
			});
		}

		public Command ChangeCategoryCommand { get; set; }

		public ICommand SettingsItemSelected { get; set; }

		public ObservableCollection<ListGroup<NavigationCategory>> MenuItems { get; set; }

		public ObservableCollection<NavigationCategory> SettingsItems { get; set; }

		/// <inheritdoc/>
		public override TelemetryEventId TelemetryEventId => TelemetryEventId.None;

		/// <inheritdoc/>
		public override TelemetryRootEventId TelemetryRootEventId => TelemetryRootEventId.None;

		public NavigationCategory SelectedItem
		{
			get => _selectedItem;

			set
			{
				if (value != null)
				{
					// Every grouped entry and every settings entry is unmarked, so the new value
					// ends up as the only flagged item; either list may still be null.
					var categoriesWithSettings = MenuItems?.SelectMany(group => group.Select(item => item))
																?.Union(SettingsItems ?? Enumerable.Empty<NavigationCategory>());
					if (categoriesWithSettings != null)
					{
						foreach (var category in categoriesWithSettings)
							category.IsSelected = false;
					}
				}

				if (value != null)
				{
					value.IsSelected = true;
					CurrentCategory = value?.Title;
				}

				// MenuItems is announced even for a null value, so the list re-reads the
				// IsSelected flags before the selection itself changes.
				OnPropertyChanged(nameof(MenuItems));
				SetProperty(ref _selectedItem, value);
			}
		}

		public string CurrentCategory
		{
			get => _currentCategory;

			set => SetProperty(ref _currentCategory, value);
		}

		public UserInfo Profile
		{
			get => _profile;

			set => SetProperty(ref _profile, value);
		}

		/// <summary>
		/// This is the MyStatus-titled entry of the first group, or null if that group lacks it;
		/// First throws if MenuItems is empty.
		/// </summary>
		NavigationCategory DefaultMenuItem => MenuItems.First().FirstOrDefault(x => x.Title.Equals(CategoryType.MyStatus.ToString()));

		/// <summary>
		/// Navigates to selected page.
		/// </summary>
		/// <returns>The <see cref="Task"/>.</returns>
		public async Task NavigateToSelectedPage()
		{
			// Any answer other than the two options, such as a dismissed sheet, does nothing.
			var action = await DialogService.DisplaySelectionSheetAsync("Settings Options", new[] { "Language", "Information" })
																										  .ConfigureAwait(false);
			switch (action)
			{
				case "Language":
					await NavigationService.ReplaceDetailPageAsync<SettingsViewModel>(null, true).ConfigureAwait(false);
					_selectedItem = null;
					break;
				case "Information":
					await NavigationService.ReplaceDetailPageAsync<AboutViewModel>(null, true).ConfigureAwait(false);
					_selectedItem = null;
					break;
			}
		}

		/// <summary>
		/// Signs out from application.
		/// </summary>
		/// <returns>The <see cref="Task"/>.</returns>
		public async Task SignOutFromApplication()
		{
			var result = await DialogService.ConfirmAsync(
				Translator.Translate("LogoutLabel"),
				Translator.Translate("LogoutConfirmationMessage"),
				Translator.Translate("Yes"),
				Translator.Translate("No"))
										 .ConfigureAwait(false);
			// Only a confirmed logout records telemetry, ends the session and replaces the main
			// page with the startup page, in that order.
			if (result)
			{
				TelemetryService.TrackActionEvent(new LogoutSecurityTelemetryAction());
				await _authorizationService.LogOut().ConfigureAwait(false);
				await NavigationService.ReplaceMainPageAsync<StartupViewModel>().ConfigureAwait(false);
			}
		}

		public Task ChangeCategoryAsync(NavigationCategory category)
		{
			// A null category returns a completed task without navigating. This happens when
			// ExecuteChangeCategoryCommand assigns null for a title not in MenuItems.
			if (category is null)
				return Task.FromResult(0);

			// Highlights the entry by title among the grouped entries only, then navigates with
			// the category object passed in.
			ExecuteChangeCategoryCommand(category?.Title);
			return NavigationService.NavigateToCategoryAsync(category);
		}

		async Task RefreshMenuItemsListAsync()
		{
			// Rebuilt from scratch on every call. Home is always present, but the second group
			// appears only when one of its entries qualifies.
			MenuItems = new ObservableCollection<ListGroup<NavigationCategory>>
			{
				new ListGroup<NavigationCategory>("FirstGroup", string.Empty)
				{
					new NavigationCategory{Id = 0, Title = "Home", Icon = "thl-home"}
				}
			};

			var secondGroup = new ListGroup<NavigationCategory>("SecondGroup", string.Empty);

			// Each entry appears only if the data store returns at least one item of that category
			// the user can access, and a null result counts as none. Example: Company items with
			// access and no accessible Centre or Personal items give a second group holding only
			// Customer.
			var companyItems = await DataStore.GetItemsAsync(nameof(CategoryType.Company)).ConfigureAwait(true);
			if (companyItems?.Any(x => x.HasUserAccess()) ?? false)
			{
				secondGroup.Add(new NavigationCategory { Id = 2, Title = "Customer", Icon = "thl-users" });
			}

			var centreItems = await DataStore.GetItemsAsync(nameof(CategoryType.Centre)).ConfigureAwait(true);
			if (centreItems?.Any(x => x.HasUserAccess()) ?? false)
			{
				secondGroup.Add(new NavigationCategory { Id = 3, Title = "Centre", Icon = "thl-apartment" });
			}

			var personalItems = await DataStore.GetItemsAsync(nameof(CategoryType.Personal)).ConfigureAwait(true);
			if (personalItems?.Any(x => x.HasUserAccess()) ?? false)
			{
				secondGroup.Add(new NavigationCategory { Id = 4, Title = "Personal", Icon = "thl-user" });
			}

			if (secondGroup.Any())
				MenuItems.Add(secondGroup);

			// The two settings entries are fixed, and only SettingsItems is announced by this
			// method.
			SettingsItems = new ObservableCollection<NavigationCategory>()
			{
				new NavigationCategory { Id = 5, Title = "Settings", Icon = "thl-cog" },
				new NavigationCategory { Id = 6, Title = "Log Out", Icon = "thl-exit" }
			};
			OnPropertyChanged(nameof(SettingsItems));
		}

		NavigationCategory SetSelectedItem()
		{
			// A stored StartPage value is cleared on read so it is consumed once; the MyStatus
			// entry is returned either way.
			var startPageValue = _settingsService.GetValue("StartPage", string.Empty);
			if (!string.IsNullOrEmpty(startPageValue))
			{
				_settingsService.AddOrUpdateValue("StartPage", (string)null);

				if (startPageValue.Equals("MyStatusViewModel"))
					return DefaultMenuItem;
			}

			return DefaultMenuItem;
		}

		async void CategoryList_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			// Only SelectedItem changes trigger navigation, including null assignments, which
			// ChangeCategoryAsync ignores.
			if (e.PropertyName.Equals(nameof(SelectedItem)))
			{
				await ChangeCategoryAsync(SelectedItem).ConfigureAwait(false);
				_selectedItem = null; // Don't remove this line as it will cause the navigation to break
			}
		}

		void ExecuteChangeCategoryCommand(string title)
		{
			// Finds the group containing the title, then the entry within it. When nothing
			// matches, the selection becomes null and the IsSelected flags stay as they were.
			var category = MenuItems?.FirstOrDefault(x => x.Any(y => y?.Title == title));
			SelectedItem = category?.FirstOrDefault(x => x?.Title == title);
			_selectedItem = null; // Don't remove this line as it will cause the navigation to break
		}
	}
}
