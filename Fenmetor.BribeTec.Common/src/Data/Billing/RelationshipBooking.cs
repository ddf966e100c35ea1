/*
 * A related booking offered for selection, with dates, quantity, credit reason and external
 * reference ids. Its sale, inventory sale and product ids are looked up from those references by
 * system name.
 */
namespace Fenmetor.BribeTec.Common.Data.Billing
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    using Newtonsoft.Json;

    using Fenmetor.BribeTec.Common.Data.Service;

    public class RelationshipBooking : ObservableObject
    {
        private bool _isSelected;

        /// <summary>
        /// Returns the object itself, and JsonIgnore keeps Json.NET from serializing it, which
        /// would otherwise form a self-referencing loop.
        /// </summary>
        [JsonIgnore]
        public RelationshipBooking BookingThis => this;

        public string RelationshipType { get; set; }

        public string Name { get; set; }

        public bool IsSelected
        {
            get => this._isSelected;

            set => this.SetProperty(ref this._isSelected, value);
        }

        public DateTime StartDate { get; set; }

        public DateTime EndDate { get; set; }

        public bool Mandatory { get; set; }

        public int Quantity { get; set; }

        public IEnumerable<ExternalReferenceIds> ExternalReferenceIds { get; set; }

        public string SubTitle { get; set; }

        public string CreditReasonName { get; set; }

        public string CreditReasonId { get; set; }

        public int ProductTypeId { get; set; }

        public bool IsLongTerm { get; set; }

        public string Icon
        {
            get
            {
                // 14000 gives "thl-office", 8000 gives "thl-work-station" and 0 gives
                // "ths-customer". 3000 and any other value give "thl-meeting-room".
                switch (this.ProductTypeId)
                {
                    case 3000: return "thl-meeting-room";
                    case 14000: return "thl-office";
                    case 8000: return "thl-work-station";
                    case 0: return "ths-customer";
                    default: return "thl-meeting-room";
                }
            }
        }

        public Pricing Pricing { get; set; }

        public Events Events { get; set; }

        /// <summary>
        /// Each of these three lookups returns the Identifier of the first entry whose SystemName
        /// matches exactly. It returns an empty string when the list is null, no entry matches, or
        /// the match has a null Identifier.
        /// </summary>
        public string InventorySaleId =>
            (this.ExternalReferenceIds == null ? string.Empty : this.ExternalReferenceIds.FirstOrDefault(e => e.SystemName == "Titan/InventorySale/InventorySaleID")?.Identifier) ??
            string.Empty;

        public string SaleId =>
            (this.ExternalReferenceIds == null ? string.Empty : this.ExternalReferenceIds.FirstOrDefault(e => e.SystemName == "Titan/Booking/SaleID")?.Identifier) ??
            string.Empty;

        public string ProductId =>
            (this.ExternalReferenceIds == null ? string.Empty : this.ExternalReferenceIds.FirstOrDefault(e => e.SystemName == "Titan/Product/ProductID")?.Identifier) ??
            string.Empty;
    }
}
