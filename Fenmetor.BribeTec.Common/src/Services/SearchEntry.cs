/*
 * Data contract for one feed item. It maps the members to the lowercase elements item, title,
 * description, link and guid, with no XML namespace.
 */
using System.Runtime.Serialization;

namespace Fenmetor.BribeTec.Common.Services
{
    [DataContract(Name = "item", Namespace = "")]
    public class SearchEntry
    {
        [DataMember(Name = "title")]
        public string Title { get; set; }
        [DataMember(Name = "description")]
        public string Description { get; set; }
        [DataMember(Name = "link")]
        public string Link { get; set; }
        [DataMember(Name = "guid")]
        public string Guid { get; set; }
    }
}
