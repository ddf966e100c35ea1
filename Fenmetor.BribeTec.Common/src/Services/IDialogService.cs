/*
 * Shows dialogs asynchronously: a one-button message, two accept/decline dialogs that return a
 * bool, and a sheet that returns the chosen option string.
 */
using System.Threading.Tasks;

namespace Fenmetor.BribeTec.Common.Services
{
    public interface IDialogService
    {        
        Task DisplayMessage(string title, string message, string action);        
        Task<bool> ConfirmAsync(string title, string message, string accept, string decline);
        Task<string> DisplaySelectionSheetAsync(string title, params string[] selections);        
        Task<bool> DisplaySelectionDialogAsync(string title, string message, string accept, string reject);                
    }
}
