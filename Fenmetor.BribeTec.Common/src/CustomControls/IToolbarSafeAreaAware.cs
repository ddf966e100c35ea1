namespace Fenmetor.BribeTec.Common.CustomControls
{
    /// <summary>
    /// Makes it possible to communicate to the FenmetorTabbedPageContainerView that this page wants to use
    /// the toolbar safe area to add padding to the content if needed.
    /// 
    /// SafeArea is required on Notched devices (iPhone X, 11 etc.) with gesture navigation. This area,
    /// above the home indicator, is counted as part of the page content and in the case of our custom
    /// tabbed page container we need to accomodate this.
    /// </summary>
    public interface IToolbarSafeAreaAware
    {
        /// <summary>
        /// Null when no safe-area padding is needed.
        /// </summary>
        double? SafeAreaBottomHeight { get; }
    }
}
