/*
 * Holds a booking termination in two shapes: a DTO whose JSON names map the service fields, and a
 * model built from it by FromDto. The conversion copies each scalar field as is and turns the exit
 * fees into a list through ExitFee.FromDto. The url, external reference, extended data and link
 * sequences are assigned directly, so the model and the DTO refer to the same sequence objects.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Fenmetor.BribeTec.Common.Data.Billing;
using Fenmetor.BribeTec.Common.Data.Service;

namespace Fenmetor.BribeTec.Common.Data.Service.Billing
{
    public class BookingTermination
    {
        public string Id { get; set; }
        public string BookingId { get; set; }
        public int TerminationTypeId { get; set; }
        public int TerminationReasonId { get; set; }
        public int TerminationInitiatorId { get; set; }
        public DateTime? TerminationDate { get; set; }
        /// <summary>
        /// NoticeDate is not nullable, unlike TerminationDate, so a DTO deserialized without
        /// noticeDate carries DateTime.MinValue into the model.
        /// </summary>
        public DateTime NoticeDate { get; set; }
        public int UserId { get; set; }
        public string Comments { get; set; }
        public DateTime? CreateDate { get; set; }
        public DateTime? DeleteDate { get; set; }
        public DateTime? EditDate { get; set; }
        public bool IsDeleted { get; set; }
        public string ModifiedBy { get; set; }
        public string SystemCaller { get; set; }
        public string TimeStamp { get; set; }
        public IEnumerable<ExitFee> ExitFees { get; set; }
        public IEnumerable<string> EfileUrls { get; set; }
        public IEnumerable<ExternalReferenceId> ExternalReferenceIds { get; set; }
        public IEnumerable<ExtendedData> ExtendedData { get; set; }
        public IEnumerable<Link> Links { get; set; }

        /// <summary>
        /// Returns null for a null source, and a null ExitFees on the DTO stays null on the model
        /// rather than becoming an empty list.
        /// </summary>
        public static BookingTermination FromDto(BookingTerminationDto source)
        {
            if (source == null) return null;
            return new BookingTermination
            {
                Id = source.Id,
                BookingId = source.BookingId,
                TerminationTypeId = source.TerminationTypeId,
                TerminationReasonId = source.TerminationReasonId,
                TerminationInitiatorId = source.TerminationInitiatorId,
                TerminationDate = source.TerminationDate,
                NoticeDate = source.NoticeDate,
                UserId = source.UserId,
                Comments = source.Comments,
                CreateDate = source.CreateDate,
                DeleteDate = source.DeleteDate,
                EditDate = source.EditDate,
                IsDeleted = source.IsDeleted,
                ModifiedBy = source.ModifiedBy,
                SystemCaller = source.SystemCaller,
                TimeStamp = source.TimeStamp,
                ExitFees = source.ExitFees?.Select(ExitFee.FromDto).ToList(),
                EfileUrls = source.EfileUrls,
                ExternalReferenceIds = source.ExternalReferenceIds,
                ExtendedData = source.ExtendedData,
                Links = source.Links
            };
        }
    }

    /// <summary>
    /// Serialization shape for the termination, with every property mapped to an explicit
    /// camel-case JSON name.
    /// </summary>
    public class BookingTerminationDto
    {
        [Newtonsoft.Json.JsonProperty("id")]
        public string Id { get; set; }
        [Newtonsoft.Json.JsonProperty("bookingId")]
        public string BookingId { get; set; }
        /// <summary>
        /// Integer ids are not nullable, so an id missing from the JSON deserializes as 0.
        /// </summary>
        [Newtonsoft.Json.JsonProperty("terminationTypeId")]
        public int TerminationTypeId { get; set; }
        [Newtonsoft.Json.JsonProperty("terminationReasonId")]
        public int TerminationReasonId { get; set; }
        /// <summary>
        /// DefaultValueHandling.Include keeps terminationInitiatorId in the JSON even when it is 0,
        /// overriding any serializer setting that would skip default values.
        /// </summary>
        [Newtonsoft.Json.JsonProperty("terminationInitiatorId", DefaultValueHandling = Newtonsoft.Json.DefaultValueHandling.Include)]
        public int TerminationInitiatorId { get; set; }
        [Newtonsoft.Json.JsonProperty("terminationDate")]
        public DateTime? TerminationDate { get; set; }
        [Newtonsoft.Json.JsonProperty("noticeDate")]
        public DateTime NoticeDate { get; set; }
        [Newtonsoft.Json.JsonProperty("userId")]
        public int UserId { get; set; }
        [Newtonsoft.Json.JsonProperty("comments")]
        public string Comments { get; set; }
        [Newtonsoft.Json.JsonProperty("createDate")]
        public DateTime? CreateDate { get; set; }
        [Newtonsoft.Json.JsonProperty("deleteDate")]
        public DateTime? DeleteDate { get; set; }
        [Newtonsoft.Json.JsonProperty("editDate")]
        public DateTime? EditDate { get; set; }
        [Newtonsoft.Json.JsonProperty("isDeleted")]
        public bool IsDeleted { get; set; }
        [Newtonsoft.Json.JsonProperty("modifiedBy")]
        public string ModifiedBy { get; set; }
        [Newtonsoft.Json.JsonProperty("systemCaller")]
        public string SystemCaller { get; set; }
        [Newtonsoft.Json.JsonProperty("timeStamp")]
        public string TimeStamp { get; set; }

        /// <summary>
        /// ExitFees is the only collection that uses a DTO type here and needs converting in
        /// FromDto, while the other collections use the same types in both classes.
        /// </summary>
        [Newtonsoft.Json.JsonProperty("exitFees")]
        public IEnumerable<ExitFeeDto> ExitFees { get; set; }
        [Newtonsoft.Json.JsonProperty("efileUrls")]
        public IEnumerable<string> EfileUrls { get; set; }
        [Newtonsoft.Json.JsonProperty("externalReferenceIds")]
        public IEnumerable<ExternalReferenceId> ExternalReferenceIds { get; set; }
        [Newtonsoft.Json.JsonProperty("extendedData")]
        public IEnumerable<ExtendedData> ExtendedData { get; set; }
        [Newtonsoft.Json.JsonProperty("links")] 
        public IEnumerable<Link> Links { get; set; }
    }
}
