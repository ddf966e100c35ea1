using Fenmetor.BribeTec.Client.Core.ViewModels.Billing;

namespace Fenmetor.BribeTec.Client.Views.Billing
{
    using System;
    using Fenmetor.BribeTec.Common;
    using Pages;

    public partial class PreviousInvoicesDetailsView : BaseContentPage, IView<PreviousInvoicesDetailsViewModel>, IDisposableExtended, IDisposable
    {
    }
}
