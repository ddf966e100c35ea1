namespace Fenmetor.BribeTec.Common.Data
{
    /// <summary>
    /// The header shown above a payment: what is paid for and, in the two-column layout, the
    /// contact who pays. BookingContext adds the price.
    /// </summary>
    public class Context
    {
        public string Name { get; set; }

        public string Description { get; set; }

        public string Icon { get; set; }

        public string ContactName { get; set; }

        public string ContactEmail { get; set; }

        public bool IsOneColumnVisible { get; set; }

        public bool IsTwoColumnVisible { get; set; }
    }
}
