/*
 * Exposes Application.Current.MainPage as an injectable property, so code can read or replace the
 * root page without using the static application object.
 */
using Fenmetor.BribeTec.Common.Services;
using System.Diagnostics.CodeAnalysis;
using Xamarin.Forms;

namespace Fenmetor.BribeTec.Client.Services
{
    [ExcludeFromCodeCoverage]
    public class MainPageProvider : IMainPageProvider
    {
        public Page MainPage
        {
            get => Application.Current.MainPage;
            set => Application.Current.MainPage = value;
        }
    }
}
