namespace Fenmetor.BribeTec.Client.Core.Services.Navigation
{
    /// <summary>
    /// Marks a dialog view that is a popup page of its own. The navigation service pushes it onto
    /// the popup stack as it is instead of placing its content inside the prompt dialog.
    /// </summary>
    public interface IPopupNavigationPage
    {
    }
}
