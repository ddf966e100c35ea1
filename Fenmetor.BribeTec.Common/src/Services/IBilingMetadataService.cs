using Fenmetor.BribeTec.Common.Data;
using System;

namespace Fenmetor.BribeTec.Common.Services
{
    /// <summary>
    /// Represents a service for getting, updating billing metadata values.
    /// </summary>
    public interface IBilingMetadataService
    {
        /// <summary>
        /// Gets the metadata.
        /// </summary>
        /// <value>
        /// The metadata.
        /// </value>
        BusinessRulesMetadata BusinessRulesMetadata { get; }

        /// <summary>
        /// Creates a new metadata object based on the billing metadata provided.
        /// </summary>
        /// <param name="businessRulesMetadata">The business rules metadata.</param>
        /// <returns></returns>
        BusinessRulesMetadata CreateMetadata(BusinessRulesMetadata businessRulesMetadata);

        /// <summary>
        /// Updates the metadata with contact values.
        /// </summary>
        /// <param name="contactFullName">Full name of the contact.</param>
        /// <param name="contactEmail">The contact email.</param>
        /// <param name="contactId">The contact identifier.</param>
        void UpdateMetadataWithContact(string contactFullName, string contactEmail, string contactId);

        /// <summary>
        /// Updates the metadata values.
        /// </summary>
        /// <param name="startDate">The start date.</param>
        /// <param name="deliveryTime">The delivery time.</param>
        /// <param name="quantity">The quantity.</param>
        /// <param name="unitPrice">The unit price.</param>
        /// <param name="totalPrice">The total price.</param>
        /// <param name="note">The note.</param>
        void UpdateMetadataValues(DateTime? startDate,
                                  TimeSpan? deliveryTime,
                                  double? quantity,
                                  decimal? unitPrice,
                                  decimal? totalPrice,
                                  string note);

        /// <summary>
        /// Clears the metadata.
        /// </summary>
        void ClearMetadata();
    }
}
