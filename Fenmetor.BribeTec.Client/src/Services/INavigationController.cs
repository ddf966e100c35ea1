using System.Threading.Tasks;

namespace Fenmetor.BribeTec.Client.Services
{
    /// <summary>
    /// A page that is asked before the user leaves it with the back button. A false answer keeps
    /// the page shown.
    /// </summary>
    public interface INavigationController
    {
        Task<bool> OnNavigatingAway();
    }
}
