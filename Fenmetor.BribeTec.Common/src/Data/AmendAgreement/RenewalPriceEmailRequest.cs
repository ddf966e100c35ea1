/*
 * Carries a renewal price email request and turns it into a RenewalPriceEmailRequestDto for
 * sending.
 */
using Newtonsoft.Json;
using Fenmetor.BribeTec.Common.Data.AmendAgreement.Dto;
using System;
using System.Collections.Generic;

namespace Fenmetor.BribeTec.Common.Data.AmendAgreement
{
    public class RenewalPriceEmailRequest
    {
        public int BookingId { get; set; }
        public string AccountId { get; set; }
        public string ContactId { get; set; }
        public int LocationNumber { get; set; }
        public DateTime RenewalEndDate { get; set; }
        public string Comment { get; set; }
        /// <summary>
        /// Copies each property one to one and gives the dto a fresh, empty ExternalReferenceIds
        /// list, so that list is never null on the result. Each call returns a new dto.
        /// </summary>
        public RenewalPriceEmailRequestDto ToDto()
        {
            var dto = new RenewalPriceEmailRequestDto
            {
                BookingId = this.BookingId,
                AccountId = this.AccountId,
                ContactId = this.ContactId,
                LocationNumber = this.LocationNumber,
                RenewalEndDate = this.RenewalEndDate,
                Comment = this.Comment,
                ExternalReferenceIds = new List<ExternalReferenceId>()
            };

            return dto;
        }
    }
}
