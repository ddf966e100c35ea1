/*
 * Builds the row template for the tickets list. Each row gets five labels, stacked top to bottom,
 * showing one ticket's case number, subcategory, account, requester email and created date.
 */
using System.Linq.Expressions;
using Autofac;
using Fenmetor.BribeTec.Client.Core.Extensions;
using Fenmetor.BribeTec.Client.Core.ViewModels.Tickets;
using Fenmetor.BribeTec.Common.Data.Tickets;
using Fenmetor.BribeTec.Diagnostics;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Fenmetor.BribeTec.Client.Views.Tickets
{
	public partial class ViewAllTicketsCoreView : ContentView
	{
		private DataTemplate CreateTicketTemplate()
		{
			// The factory runs for each cell created, so rows never share label instances; each
			// row's binding context supplies its ticket.
			return new DataTemplate(() =>
			{
				var caseNumberLabel = new Label();
				// nameof keeps the binding path in step if the Ticket property is renamed; the
				// path resolves against the cell's binding context.
				caseNumberLabel.SetBinding(Label.TextProperty, nameof(Ticket.CaseNumber));

				var subCategoryNameLabel = new Label();
				subCategoryNameLabel.SetBinding(Label.TextProperty, nameof(Ticket.SubCategoryName));

				var accountNameLabel = new Label();
				accountNameLabel.SetBinding(Label.TextProperty, nameof(Ticket.AccountName));

				var requesterEmailLabel = new Label();
				requesterEmailLabel.SetBinding(Label.TextProperty, nameof(Ticket.RequesterEmail));

				var createdDateLabel = new Label();
				createdDateLabel.SetBinding(Label.TextProperty, nameof(Ticket.CreatedDate));

				// ViewCell wraps the layout so the template yields a Cell, which is what the list
				// expects from an item template.
				return new ViewCell
				{
					View = new StackLayout
					{
						Children =
						{
							caseNumberLabel,
							subCategoryNameLabel,
							accountNameLabel,
							requesterEmailLabel,
							createdDateLabel
						}
					}
				};
			});
		}
	}
}
