namespace Fenmetor.BribeTec.Client.Services
{
    /// <summary>
    /// A page with a history of its own (a browser, for example). Going back steps through that
    /// history first; the page is left only once it cannot go back any further.
    /// </summary>
    public interface IPageLevelNavigation
    {
        bool CanGoBack();

        void NavigateBack();
    }
}
