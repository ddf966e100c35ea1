/*
 * Page appearance hooks, plus an async OnNavigatingAway returning a bool; BaseViewModel answers
 * true.
 */
using System.Threading.Tasks;

namespace Fenmetor.BribeTec.Client.Core.ViewModels
{
    public interface IPageLifeCycleEvents
    {
        void OnAppearing();

        void OnDisappearing();

        Task<bool> OnNavigatingAway();
    }
}
