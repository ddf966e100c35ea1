/*
 * Opens the add-contact page through the navigation service and returns a task whose result is
 * typed as the Contact that page produces.
 */
namespace Fenmetor.BribeTec.Client.Core.ViewModels.AddOrEditContact
{
  using System.Threading.Tasks;
  using Fenmetor.BribeTec.Client.Core.Extensions;
  using Fenmetor.BribeTec.Client.Core.Utils.Navigation;
  using Fenmetor.BribeTec.Common;
  using Fenmetor.BribeTec.Common.Data.Service;

  public static class AddContactNavigationServiceExtensions
  {
    public static Task<Contact> NavigateToAddContactPageAsync(this INavigationService navigationService, string companyName, bool editContact)
    {
      // The values are stored under these literal key names, so renaming a key changes what the
      // receiving side finds under it.
      var navigationParams = new AwaitableNavigationParameters<Contact>
      {
        { "companyName", companyName },
        { "editContact", editContact }
      };
      return
        navigationService.NavigateWithAwaitableResultAsync<AddContactViewModel, Contact>(
          navigationParams);
    }
  }
}
