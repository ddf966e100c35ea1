/*
 * Dialog view whose view model lives in BindingContext; the apply button, or tapping a list item
 * when auto-apply is on, runs the view model's apply command through one guarded helper.
 */
using Fenmetor.BribeTec.Client.Resources;
using Fenmetor.BribeTec.Common;
using System;
using System.Diagnostics.CodeAnalysis;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Fenmetor.BribeTec.Client.Views.CustomControls.PromptDialog
{
	[ExcludeFromCodeCoverage]
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class PickerPromptDialogView : PromptDialogView, IDialogView<PickerPromptDialogViewModel>
	{
		public PickerPromptDialogView()
		{
			InitializeComponent();
		}

		public PickerPromptDialogViewModel ViewModel
		{
			// The handlers below need a PickerPromptDialogViewModel here, because the cast yields
			// null for any other BindingContext.
			get => BindingContext as PickerPromptDialogViewModel;
			set => BindingContext = value;
		}

		private void ApplyButton_Clicked(object sender, EventArgs e)
		{
			ExecuteApplyCommand();
		}

		private void ListItems_ItemTapped(object sender, ItemTappedEventArgs e)
		{
			if (ViewModel.IsAutoApplyEnabled)
			{
				ExecuteApplyCommand();
			}

			// On iOS, a tap also takes focus away from the search entry.
			if (Device.RuntimePlatform == Device.iOS)
			{
				this.SearchEntry.Unfocus();
			}
		}

		private void ExecuteApplyCommand()
		{
			// Runs the command only if it is set and CanExecute(null) allows it.
			if (ViewModel.ApplyCommand != null && ViewModel.ApplyCommand.CanExecute(null))
			{
				ViewModel.ApplyCommand.Execute(null);
			}
		}
	}
}
