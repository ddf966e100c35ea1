/*
 * Holds one location as both a JSON model and a SQLite row. SQLite-Net Extensions attributes tie
 * it to its address, its options, its opening hours and other locations. Two list setters derive
 * stored values: ExternalReferences sets CorpVentureId, and ExtendedData sets CountryName and
 * raises change events for HasPsp and HasSaltoLock. These run only when a whole list is assigned,
 * so adding to or editing a list in place leaves the derived values stale. Properties marked
 * Ignore are not stored in SQLite, while JsonIgnore keeps properties out of the JSON.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Newtonsoft.Json;
using Fenmetor.BribeTec.Common.Data.Common;
using Fenmetor.BribeTec.Common.Data.Service;
using SQLite;
using SQLiteNetExtensions.Attributes;


namespace Fenmetor.BribeTec.Common.Data
{
    public class Location : ObservableObject, IContextObject
    {
        [JsonProperty("id"), PrimaryKey]
        public string Id { get; set; }

        [JsonProperty("latitude")]
        public double Latitude { get; set; }

        [JsonProperty("longitude")]
        public double Longitude { get; set; }

        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("divisionId")]
        public int DivisionId { get; set; }

        [JsonProperty("brandId")]
        public string BrandId { get; set; }

        [JsonProperty("currencyId")]
        public string CurrencyId { get; set; }

        [Ignore]
        public Currency Currency { get; set; }

        [Ignore]
        public int PriceFormating { get; set; }

        /// <summary>
        /// Local-only link to the Address row, filled by the relationship helpers and hidden from
        /// JSON.
        /// </summary>
        [JsonIgnore, ForeignKey(typeof(Address))]
        public int AddressId { get; set; }

        /// <summary>
        /// CascadeOperation.All makes cascading reads, inserts and deletes of this location carry
        /// the address along.
        /// </summary>
        [JsonProperty("address"), OneToOne(CascadeOperations = CascadeOperation.All)]
        public Address Address { get; set; }

        [Ignore]
        public EmailAddress Email { get; set; }

        /// <summary>
        /// Plain string column that is stored, unlike the Email object above, which SQLite ignores.
        /// </summary>
        public string EmailAddress { get; set; }

        [JsonIgnore]
        public string FormattedDescription
        {
            // Gives "City, Street1", for example City "Leeds" and Street1 "1 High St" give "Leeds,
            // 1 High St". It returns an empty string when Address is null.
            get
            {
                var stringBuilder = new StringBuilder();
                if (Address != null)
                {
                    stringBuilder.AppendFormat("{0}, {1}", Address.City, Address.Street1);
                }
                return stringBuilder.ToString();
            }
        }

        [JsonProperty("isOpsCentre")]
        public bool IsOpsCentre { get; set; }

        /// <summary>
        /// Rows of LocationOps whose CentreId is this Id list the ops centres serving this
        /// location. Cascading inserts also write those links.
        /// </summary>
        [ManyToMany(typeof(LocationOps), nameof(LocationOps.CentreId), nameof(RelatedCentres), CascadeOperations = CascadeOperation.CascadeRead | CascadeOperation.CascadeInsert)]
        public List<Location> OpsCentres { get; set; }

        /// <summary>
        /// Inverse side: the locations that name this one as their OpsCentreId. It is read-only, so
        /// saving it writes no links.
        /// </summary>
        [ManyToMany(typeof(LocationOps), nameof(LocationOps.OpsCentreId), nameof(OpsCentres), CascadeOperations = CascadeOperation.CascadeRead, ReadOnly = true)]
        public List<Location> RelatedCentres { get; set; }

        private List<ExternalReference> _externalReferences;

        /// <summary>
        /// Set only by the ExternalReferences setter, and stored in SQLite even though it is left
        /// out of JSON.
        /// </summary>
        [JsonIgnore]
        public int CorpVentureId { get; set; }

        [JsonProperty("externalReferenceIds"), Ignore]
        public List<ExternalReference> ExternalReferences
        {
            get
            {
                return _externalReferences;
            }
            set
            {
                _externalReferences = value;
                // Takes the first reference with this system name and parses its Identifier, so
                // "42" gives 42. A null list, no match or a non-numeric value leaves CorpVentureId
                // at its earlier value.
                if (int.TryParse(ExternalReferences?.FirstOrDefault(x => x.SystemName.Equals("Titan/Centre/CorporateVentureId"))?.Identifier, out int outValue))
                {
                    CorpVentureId = outValue;
                }
            }
        }
        [JsonIgnore]
        public string LocationNumber { get => Id; }
        /// <summary>
        /// Linked through LocationOpeningHours.LocationId matching this Id.
        /// </summary>
        [JsonIgnore, OneToMany("LocationId")]
        public List<LocationOpeningHours> OpeningHours
        {
            get; set;
        }

        private List<Service.KeyValuePair> _extendedData;

        [JsonProperty("extendedData"), Ignore]
        public List<Service.KeyValuePair> ExtendedData
        {
            get
            {
                return _extendedData;
            }
            set
            {
                _extendedData = value;
                // These computed properties read the list, so bindings are told to re-read them
                // each time a new list is assigned.
                OnPropertyChanged(nameof(HasPsp));
                OnPropertyChanged(nameof(HasSaltoLock));

                // Overwrites CountryName on every assignment and sets it to null when no entry
                // exists. A "CountryName" JSON field read after "extendedData" replaces this
                // value.
                CountryName = ExtendedData?.FirstOrDefault(x => x.Key == "TranslatedCountryName")?.Value;
            }
        }

        [JsonIgnore, ForeignKey(typeof(LocationOptions))]
        public int OptionsId { get; set; }

        [JsonProperty("options"), OneToOne(CascadeOperations = CascadeOperation.All)]
        public LocationOptions Options { get; set; }

        /// <summary>
        /// Case-sensitive exact match, so "salto" gives false. A null list also gives false.
        /// </summary>
        [JsonIgnore, Ignore]
        public bool HasSaltoLock => ExtendedData?.FirstOrDefault(x => x.Key.Equals("KeylessLockProvider"))?.Value == "Salto";

        [JsonIgnore, Ignore]
        public string DefaultOpsLocationNumber => ExtendedData?.FirstOrDefault(x => x.Key.Equals("DefaultOpsLocationNumber"))?.Value;

        /// <summary>
        /// True when any PaymentProviderId entry parses to a positive number: "3" gives true, while
        /// "0", "abc" or a null list give false.
        /// </summary>
        [JsonIgnore, Ignore]
        public bool HasPsp => ExtendedData?.Any(x => x.Key == "PaymentProviderId" && int.TryParse(x.Value, out int result) && result > 0) ?? false;

        [JsonProperty("CountryName")]
        public string CountryName { get; set; }

        private bool _isSelected = false;

        [JsonIgnore]
        public bool IsSelected
        {
            get => _isSelected;
            // Goes through the base SetProperty so that selection changes can notify bindings.
            set => SetProperty(ref _isSelected, value);
        }

        [JsonProperty("taxNumberSettingId")]
        public int TaxNumberSettingId { get; set; }

        [JsonIgnore]
        public string ProductTypeName { get; set; }
    }
}
