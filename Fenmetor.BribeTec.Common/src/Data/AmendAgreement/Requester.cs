/*
 * A requester, given as a name paired with an integer value.
 */
namespace Fenmetor.BribeTec.Common.Data.AmendAgreement
{
    public class Requester
    {
        public string RequesterName { get; set; }
        public  int RequesterValue { get; set; }
    }
}
