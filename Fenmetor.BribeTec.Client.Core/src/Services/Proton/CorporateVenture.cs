using System.Collections.Generic;

namespace Fenmetor.BribeTec.Client.Core.Services.Proton
{
    /// <summary>
    /// The Static API's corporate venture as read by GetAssociatedCorpVentureIds: the ids of the
    /// ventures associated with it.
    /// </summary>
    public class CorporateVenture
    {
        public IEnumerable<int> AssociatedCorpVentureIds { get; set; }
    }
}
