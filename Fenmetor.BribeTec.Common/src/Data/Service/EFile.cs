/*
 * Describes an uploaded file record that is read from JSON and stored as a SQLite row keyed by Id.
 * It has a display name that prefers the description. A static extension pulls a numeric id out of
 * the file's download link.
 */
using Newtonsoft.Json;
using SQLite;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Fenmetor.BribeTec.Common.Data.Service
{
    public class EFile : ObservableObject
    {
        private bool _isSelected;

        [JsonProperty("id"), PrimaryKey]
        public string Id { get; set; }

        [JsonProperty("accountId")]
        public string AccountId { get; set; }

        [JsonProperty("originalFileName")]
        public string OriginalFileName { get; set; }

        [JsonProperty("description")]
        public string Description { get; set; }

        [JsonProperty("categoryId")]
        public string CategoryId { get; set; }

        [JsonProperty("createDate")]
        public DateTime CreateDate { get; set; }

        /// <summary>
        /// This is UI selection state only. JsonIgnore and Ignore keep it out of both JSON and
        /// SQLite, and changes go through SetProperty.
        /// </summary>
        [JsonIgnore, Ignore]
        public bool IsSelected
        {
            get => _isSelected;
            set => SetProperty(ref _isSelected, value);
        }

        /// <summary>
        /// The links are read from JSON but not stored in SQLite, so a record loaded from the
        /// database has null Links.
        /// </summary>
        [JsonProperty("links"), Ignore]
        public IEnumerable<Link> Links { get; set; }

        [JsonProperty("locationNumber")]
        public string LocationNumber { get; set; }

        //declared as string because Json comes in as "\/Date(1587990630000)\/"
        [JsonProperty("timestamp")]
        public string Timestamp { get; set; }

        public string Name
        {
            get
            {
                // A null, empty or whitespace-only Description falls back to OriginalFileName,
                // which may itself be null.
                return !string.IsNullOrWhiteSpace(Description)
                    ? Description
                    : OriginalFileName;
            }
        }
    }

    public static class EFileExtensions
    {
        /// <summary>
        /// Returns the integer after the last slash of the first EfileDownload link's Href. For
        /// example, "api/v1/efiles/123" gives 123. It returns -1 when Links is null, when there is
        /// no such link, when Href is null, or when the last segment is not an integer, such as an
        /// empty segment after a trailing slash or "123?x=1".
        /// </summary>
        public static int ParseId(this EFile efile)
        {
            if (efile.Links != null)
            {
                var efileLink = efile.Links.FirstOrDefault(l => l.Rel == RelEnum.EfileDownload);
                if(efileLink != null && int.TryParse(efileLink.Href?.Split('/').LastOrDefault(), out var id))
                {
                    return id;
                }
            }

            return -1;
        }
    }

}
