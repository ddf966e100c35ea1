namespace Fenmetor.BribeTec.Client.Core.ViewModels.Dialog.Date
{
    /// <summary>
    /// A centre the documents and e-mails can be limited to; a null CenterId means every centre.
    /// </summary>
    public class CenterFilterChoice
    {
        public string CenterId { get; set; }

        public string Description { get; set; }

        /// <summary>
        /// The choice the filter starts on; it gives no chip.
        /// </summary>
        public bool IsDefault { get; set; }
    }
}
