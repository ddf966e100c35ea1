/*
 * Base row shared by account and contact search results, carrying the account-level fields both
 * show. IsPlaceholder and IsSelected are UI state excluded from JSON, and IsSelected is set
 * through the base SetProperty rather than a plain field write.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using Fenmetor.BribeTec.Common.Data.Service;

namespace Fenmetor.BribeTec.Common.Data.CustomerSearch
{
    public class CustomerSearchResult : ObservableObject
    {
        bool _isSelected = false;

        [JsonIgnore]
        public bool IsPlaceholder { get; set; }

        [JsonIgnore]
        public bool IsSelected
        {
            get { return _isSelected; }
            set { SetProperty(ref _isSelected, value); }
        }

        public string AccountId { get; set; }
        public string AccountName { get; set; }
        public IEnumerable<string> AccountEmails { get; set; }
        public bool AccountIsBlocked { get; set; }
        public string AccountHomeLocationNumber { get; set; }
        public string AccountHomeLocationName { get; set; }
        public bool? AccountHomeLocationIsOpsCentre { get; set; }
        /// <summary>
        /// Neither the account nor the contact constructor sets this, so it stays 0 unless
        /// assigned.
        /// </summary>
        public int CompanyDetailsTabIndex { get; set; }
        public IEnumerable<ExternalReference> AccountExternalReferences { get; set; }
        public IEnumerable<MembershipDto> ContactMemberships { get; set; }
        public string RecordType { get; set; }
    }
}
