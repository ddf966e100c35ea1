/*
 * Lists document types with fixed numbers from 1 to 15. Members can be reordered without changing
 * any stored or sent value, but the default value 0 matches no member.
 */
using System.ComponentModel;

namespace Fenmetor.BribeTec.Common.Data.Service
{
    public enum DocumentTypeEnum
    {
        AgreementsAndTerminations = 1,
        CustomerCorrespondence = 2,
        CustomerExperience = 3,
        InvoiceAndPayment = 4,
        Other = 5,
        AgreementsMovesAndRenewals = 6,
        PaymentNotifications = 7,
        ServiceAdditionsChanges = 8,
        Communications = 9,
        /// <summary>
        /// The Description attribute gives a readable label with a space, for code that reads
        /// descriptions instead of member names.
        /// </summary>
        [Description("KYC Documents")]
        KYCDocuments= 10,
        AgreementAmendment = 11,
        AgreementFollowOn = 12,
        AgreementTermination = 13,
        MasterLetOfAgreement = 14,
        MoveOutNotification = 15
    }
}
