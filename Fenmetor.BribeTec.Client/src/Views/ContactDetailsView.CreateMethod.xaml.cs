/*
 * Builds the contact details page's content on demand. Create loads the page's compiled XAML and
 * then sets the toolbar title from the Strings resource, so the two steps must stay in that order.
 */
using System;
using Fenmetor.BribeTec.Client.Core.ViewModels;
using Fenmetor.BribeTec.Common;
using Fenmetor.BribeTec.Client.Core.Database;
using Fenmetor.BribeTec.Client.Core.Services;
using Fenmetor.BribeTec.Client.Resources.Colors;
using IDatabase = Fenmetor.BribeTec.Client.Core.Database.IDatabase;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Fenmetor.BribeTec.Client.Helpers;
using Fenmetor.BribeTec.Client.Views.Pages;
using Xamarin.Auth;
using Fenmetor.BribeTec.Client.Resources.Images;
using Region = Fenmetor.BribeTec.Client.Core.Database.Region;
using Country = Fenmetor.BribeTec.Client.Core.Database.Country;
using Fenmetor.BribeTec.Client.Resources.Strings;
using Fenmetor.BribeTec.Diagnostics.Telemetry;
using ElevatedNoOrgTelemetry = Fenmetor.BribeTec.Client.Core.Telemetry.ElevatedNoOrg;
using ElevatedWithOrgTelemetry = Fenmetor.BribeTec.Client.Core.Telemetry.ElevatedWithOrg;

namespace Fenmetor.BribeTec.Client.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ContactDetailsView : BaseContentPage, IView<ContactDetailsViewModel>, IDisposableExtended, IDisposable
    {
        public void Create()
        {
            // InitializeComponent builds the element tree declared in the page's XAML, so it runs
            // first; elements it creates are unset before this call.
            InitializeComponent();
            // Runs only after the XAML content exists, so the title is applied to the built page.
            Toolbar.SetTitle(Strings.ContactDetailsTitle);
        }
    }
}
