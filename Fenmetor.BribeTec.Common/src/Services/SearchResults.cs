using System.Collections.ObjectModel;
using System.Runtime.Serialization;

namespace Fenmetor.BribeTec.Common.Services
{
    // feed and channel are often used interchangeably. In this instance,
    // Channel refers to a collection of generic syndicated content
    // (e.g., a videofeed or podcast feed)
    // rather than a specific channel in the Google Apps for Business context
    [CollectionDataContract(Name = "channel", Namespace = "")]
    public class SearchResults : Collection<SearchEntry>
    {
        [DataMember(Name = "title")]
        public string Title { get; set; }
    }
}
