/*
 * Pairs an attachment's URL with its description and has no behaviour.
 */
namespace Fenmetor.BribeTec.Common.Data.Service.Billing
{
    public class BookingTerminationAttachment
    {
        public string Url { get; set; }
        public string Description { get; set; }
    }
}
