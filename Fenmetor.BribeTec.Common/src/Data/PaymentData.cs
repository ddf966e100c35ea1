/*
 * Converts a service PaymentCard into a flat PaymentData holding card or bank-mandate details.
 * FromDto copies the string and date fields directly and parses the card's expiry text into a
 * nullable DateTime.
 */
using System;
using System.Globalization;
using Fenmetor.BribeTec.Common.Data.Service;

namespace Fenmetor.BribeTec.Common.Data
{
    public class PaymentData
    {
        #region Public Properties

        public string PaymentCardKey { get; set; }

        public string NameOnCard { get; set; }

        public DateTime? ValidTo { get; set; }

        public string LastFourDigits { get; set; }

        public int CardTypeId { get; set; }

        public bool IsPrimaryCard { get; set; }

        public string BankName { get; set; }

        public DateTime? MandateDate { get; set; }

        public string AccountNumber { get; set; }

        public string SortCode { get; set; }

        public string Status { get; set; }

        public string CardType { get; set; }
        #endregion

        #region Public Utils

        /// <summary>
        /// Returns null for a null card. PaymentCardKey, CardTypeId and IsPrimaryCard are not
        /// copied, so they keep their defaults (null, 0, false).
        /// </summary>
        public static PaymentData FromDto(PaymentCard paymentCard)
        {
            if (paymentCard == null)
            {
                return null;
            }

            PaymentData paymentData = new PaymentData();

            if (paymentCard != null)
            {
                paymentData.LastFourDigits = paymentCard.LastFourDigits;
                paymentData.NameOnCard = paymentCard.NameOnCard;
                paymentData.BankName = paymentCard.BankName;
                paymentData.MandateDate = paymentCard.MandateDate;
                paymentData.AccountNumber = paymentCard.AccountNumber;
                paymentData.SortCode = paymentCard.SortCode;
                paymentData.Status = paymentCard.Status;
                paymentData.CardType = paymentCard.CardType;

                // Expiry must be exactly four digits, month then two-digit year: "0725" gives 1
                // July 2025, with the year resolved by the current culture's calendar. "07/25",
                // empty or null fails, and ValidTo stays null.
                if (DateTime.TryParseExact(paymentCard.ValidTo, "MMyy", CultureInfo.CurrentCulture,
                    DateTimeStyles.None, out DateTime validTo))
                {
                    paymentData.ValidTo = validTo;
                }                
            }

            return paymentData;
        }

        #endregion
    }
}
