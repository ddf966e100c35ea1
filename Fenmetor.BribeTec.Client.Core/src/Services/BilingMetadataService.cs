/*
 * Keeps a single BusinessRulesMetadata instance in memory: CreateMetadata stores it, the update
 * methods change fields on that same instance, and ClearMetadata drops it. Callers that hold the
 * returned reference see later updates, since no copy is made.
 */
using System;
using Fenmetor.BribeTec.Common.Data;
using Fenmetor.BribeTec.Common.Services;

namespace Fenmetor.BribeTec.Client.Core.Services
{
    public class BilingMetadataService : IBilingMetadataService
    {
        private BusinessRulesMetadata _businessRulesMetadata;

        public BusinessRulesMetadata BusinessRulesMetadata => _businessRulesMetadata;

        public BusinessRulesMetadata CreateMetadata(BusinessRulesMetadata businessRulesMetadata)
        {
            // The assignment's value is returned, so the caller gets back the very object it
            // passed in.
            return _businessRulesMetadata = businessRulesMetadata;
        }

        public void ClearMetadata()
        {
            // After this, either update method throws NullReferenceException until CreateMetadata
            // is called again.
            _businessRulesMetadata = null;
        }

        public void UpdateMetadataWithContact(string contactFullName, string contactEmail, string contactId)
        {
            _businessRulesMetadata.ContactSelected = contactFullName;
            _businessRulesMetadata.ContactEmailSelected = contactEmail;
            _businessRulesMetadata.ContactId = contactId;
        }

        public void UpdateMetadataValues(DateTime? startDate, TimeSpan? deliveryTime, double? quantity, decimal? unitPrice, decimal? totalPrice, string note)
        {
            // Each Value is overwritten as given, so passing null for an argument clears that
            // field rather than keeping its old value.
            _businessRulesMetadata.StartDate.Value = startDate;
            _businessRulesMetadata.DeliveryTime.Value = deliveryTime;
            _businessRulesMetadata.Quantity.Value = quantity;
            _businessRulesMetadata.UnitPrice.Value = unitPrice;
            _businessRulesMetadata.TotalPrice.Value = totalPrice;
            _businessRulesMetadata.Notes.Value = note;
        }
    }
}
