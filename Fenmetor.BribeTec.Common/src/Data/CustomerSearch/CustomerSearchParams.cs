/*
 * Holds sort, paging and filter settings and converts them into a SearchQuery, turning each order
 * item into its string and the filter rule into processed form.
 */
using System.Collections.Generic;
using System.Linq;
using Fenmetor.BribeTec.Common.Data.Service.AzureSearch;
using Fenmetor.BribeTec.Common.Helpers;

namespace Fenmetor.BribeTec.Common.Data.CustomerSearch
{
    public class CustomerSearchParams
    {
        public List<OrderItem> OrderBy { get; set; }
        public Continuation Token { get; set; }
        public IFilterRule Filter { get; set; }

        public SearchQuery ToDto()
        {
            // Page is one past the token's NextPage, so NextPage 2 requests page 3; with no token,
            // page and page size stay null.
            return new SearchQuery
            {
                OrderBy = OrderBy?.Select(orderBy => orderBy.ToString()),
                Filter = Filter?.ProcessRule(),
                Page = Token?.NextPage + 1,
                PageSize = Token?.PageSize
            };
        }
    }
}
