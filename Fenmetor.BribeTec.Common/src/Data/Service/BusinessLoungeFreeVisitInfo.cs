/*
 * Two flags with no JsonProperty attributes, so JSON uses their property names.
 */
using Newtonsoft.Json;

namespace Fenmetor.BribeTec.Common.Data.Service
{
    public class BusinessLoungeFreeVisitInfo
    {
        public bool HasFreeVisit { get; set; }
        public bool HasFreeGuest { get; set; }
    }
}
