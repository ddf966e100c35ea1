/*
 * Holds one booking as an agreement that can be amended. FromDto builds it from a BookingDto, and
 * UpdateFromBusinessRuleEngine refreshes it later. FromDto copies booking identity, inventory,
 * dates and price. It also turns the DTO's option flags into an ordered list of
 * AmendAgreementAction values through GetAvailableActions. FromDto leaves Currency and
 * NumberOfDecimals unset, so FormattedPrice only gets its currency and precision after
 * UpdateFromBusinessRuleEngine runs. That call also replaces the dates and price with the
 * RelationshipAgreement's values.
 */
namespace Fenmetor.BribeTec.Common.Data.AmendAgreement
{
    using System;
    using System.Collections.Generic;

    using Fenmetor.BribeTec.Common.Data.AmendAgreement.Enum;
    using Fenmetor.BribeTec.Common.Data.Service;
    using Fenmetor.BribeTec.Common.Extensions;

    public class Agreement
    {
        public string BookingId { get; set; }

        public string PreviousBookingId { get; set; }

        public int InventoryId { get; set; }

        public string InventoryDescription { get; set; }

        public string InventoryUsageId { get; set; }

        public int InventoryConfigurationTypeId { get; set; }

        public int ProductTypeId { get; set; }

        public int NumberOfOccupants { get; set; }

        public string ProductTypeName { get; set; }

        public string AccountId { get; set; }

        public string ContactId { get; set; }

        public string OpportunityId { get; set; }

        public int LocationNumber { get; set; }

        public string SaleId { get; set; }

        public DateTime StartDateTime { get; set; }

        public DateTime EndDateTime { get; set; }

        /// <summary>
        /// Unlike StartDateTime and EndDateTime these are nullable, and
        /// UpdateFromBusinessRuleEngine leaves them as FromDto set them.
        /// </summary>
        public DateTime? RenewalStartDateTime { get; set; }

        public DateTime? RenewalEndDateTime { get; set; }

        public decimal Price { get; set; }

        /// <summary>
        /// FromDto fills this from GetAvailableActions, so after FromDto it is an empty list rather
        /// than null when no option applies.
        /// </summary>
        public IList<AmendAgreementAction> AvailableActions { get; set; }

        public Currency Currency { get; set; }

        public int NumberOfDecimals { get; set; }

        /// <summary>
        /// Neither FromDto nor UpdateFromBusinessRuleEngine sets this, so it stays false unless a
        /// caller assigns it.
        /// </summary>
        public bool IsNoticeVisible { get; set; }

        /// <summary>
        /// Price, Currency and NumberOfDecimals are read on every access, so the text follows the
        /// latest UpdateFromBusinessRuleEngine call.
        /// </summary>
        public string FormattedPrice => this.Currency.FormatValue(this.Price, this.NumberOfDecimals);

        /// <summary>
        /// A null ProductTypeName concatenates as empty, so with no product type and
        /// InventoryDescription "Desk 4" the title is " Desk 4", with a leading space.
        /// </summary>
        public string Title => this.ProductTypeName + " " + this.InventoryDescription;

        /// <summary>
        /// A null DTO returns null instead of throwing, so callers must check the result.
        /// </summary>
        public static Agreement FromDto(BookingDto bookingDto)
        {
            if (bookingDto == null)
            {
                return null;
            }

            // ProductTypeName is taken from the DTO's ProductTypeName.Description and stays null
            // when that object is null.
            var agreement = new Agreement
                                {
                                    BookingId = bookingDto.Id,
                                    InventoryId = bookingDto.InventoryId,
                                    InventoryDescription = bookingDto.InventoryDescription,
                                    ProductTypeId = bookingDto.ProductTypeId,
                                    ProductTypeName = bookingDto.ProductTypeName?.Description,
                                    AccountId = bookingDto.AccountId,
                                    ContactId = bookingDto.ContactId,
                                    LocationNumber = bookingDto.LocationNumber,
                                    SaleId = bookingDto.SaleId,
                                    StartDateTime = bookingDto.StartDate,
                                    EndDateTime = bookingDto.EndDate,
                                    RenewalStartDateTime = bookingDto.RenewalStartDate,
                                    RenewalEndDateTime = bookingDto.RenewalEndDate,
                                    AvailableActions = GetAvailableActions(bookingDto.Options),
                                    Price = bookingDto.Price,
                                    InventoryUsageId = bookingDto.InventoryUsageId,
                                    NumberOfOccupants = bookingDto.NumberOfOccupants,
                                    InventoryConfigurationTypeId = bookingDto.InventoryConfigurationTypeId,
                                    OpportunityId = bookingDto.OpportunityId,
                                    PreviousBookingId = bookingDto.PreviousBookingId
                                };

            return agreement;
        }

        /// <summary>
        /// Ten flags are checked in a fixed order, and each true flag appends its action, so the
        /// list order follows these checks. For example, AmendRecentRenewal and ChangeProduct both
        /// true gives [AmendRecentRenewal, ChangeProduct]. A null source yields an empty list,
        /// never null.
        /// </summary>
        public static IList<AmendAgreementAction> GetAvailableActions(OptionDto source)
        {
            IList<AmendAgreementAction> actions = new List<AmendAgreementAction>();
            if (source != null)
            {
                if (source.AmendUpcomingRenewalPrice)
                {
                    actions.Add(AmendAgreementAction.AmendUpcomingRenewalPrice);
                }

                if (source.AmendUpcomingRenewal)
                {
                    actions.Add(AmendAgreementAction.AmendUpcomingRenewal);
                }

                if (source.AmendRecentRenewal)
                {
                    actions.Add(AmendAgreementAction.AmendRecentRenewal);
                }

                if (source.RenewRecentTermination)
                {
                    actions.Add(AmendAgreementAction.RenewRecentTermination);
                }

                if (source.MoveWithinThisCentre)
                {
                    actions.Add(AmendAgreementAction.MoveWithinThisCentre);
                }

                if (source.MoveToAnotherCentre)
                {
                    actions.Add(AmendAgreementAction.MoveToAnotherCentre);
                }

                if (source.ChangeProduct)
                {
                    actions.Add(AmendAgreementAction.ChangeProduct);
                }

                if (source.UpgradeDowngradeProduct)
                {
                    actions.Add(AmendAgreementAction.UpgradeDowngradeProduct);
                }

                if (source.RequestToEarlyTerminate)
                {
                    actions.Add(AmendAgreementAction.RequestToEarlyTerminate);
                }

                if (source.RequestFullCancellation)
                {
                    actions.Add(AmendAgreementAction.RequestFullCancellation);
                }
            }

            return actions;
        }

        /// <summary>
        /// Overwrites the start and end dates, price, currency and precision, and a null Price
        /// becomes 0. A null argument throws NullReferenceException because nothing is checked
        /// first.
        /// </summary>
        public void UpdateFromBusinessRuleEngine(RelationshipAgreement relationshipAgreement)
        {
            this.StartDateTime = relationshipAgreement.StartDate;
            this.EndDateTime = relationshipAgreement.EndDate;
            this.Price = relationshipAgreement.Price.GetValueOrDefault();
            this.Currency = relationshipAgreement.Currency;
            this.NumberOfDecimals = relationshipAgreement.NumberOfDecimals;
        }
    }
}
