namespace Fenmetor.BribeTec.Client.Core.Navigation
{
    /// <summary>
    /// An alert a view model sends through MessagingCenter ("message") for the page to show.
    /// </summary>
    public class MessagingCenterAlert
    {
        public string Title { get; set; }

        public string Message { get; set; }

        public string Cancel { get; set; }
    }
}
