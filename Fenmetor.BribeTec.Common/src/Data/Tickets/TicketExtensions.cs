/*
 * Converts a ServiceRequestItemDto into a Ticket and maps raw category and status strings to their
 * typed wrappers. FromDto fills the shared fields first, then branches on ServiceRequestSource to
 * read status, case identifiers, subcategory name and tags the way each backend supplies them, and
 * sets each date only when DateTime.TryParse accepts it. Both string helpers return null for null
 * input and otherwise always return an instance, so unknown codes pass through as plain values.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using Fenmetor.BribeTec.Common.Data.Service;
using Fenmetor.BribeTec.Common.Data.Tickets.Dto;
using Fenmetor.BribeTec.Common.Data.Tickets.Enum;
using Fenmetor.BribeTec.Common.Extensions;

namespace Fenmetor.BribeTec.Common.Data.Tickets
{
    public static class TicketExtensions
    {
        public static Ticket FromDto(this ServiceRequestItemDto dto)
        {
            if (dto == null)
                return null;

            // Category prefers the resolved subcategory's Description and falls back to the raw
            // SubCategoryId; if both are null, Category is null.
            var ticket = new Ticket
            {
                ReferenceId = dto.Id,
                Category = GetCategoryFromString(dto.TicketingSubCategory?.Description ?? dto.SubCategoryId)
            };

            if (DateTime.TryParse(dto.EditDate, out var editDate))
                ticket.EditDate = editDate;

            ticket.AccountId = dto.AccountId;
            ticket.AccountName = dto.AccountName;

            // Exact, case-sensitive match; any other source leaves status, ticket source, case
            // fields, subcategory name and tags unset by this method.
            if (dto.ServiceRequestSource == "CRM")
            {
                ticket.Status = GetStatusFromString(dto.StatusReason?.Description ?? dto.StatusReasonId);
                ticket.TicketSource = TicketSource.CRM;
                // External references are found by fixed SystemName keys; a null list or no match
                // yields null.
                ticket.CaseId = dto.ExternalReferenceIds?.FirstOrDefault(item => item.SystemName == "Dynamics/Case/CaseId")?.Identifier;
                ticket.CaseNumber = dto.ExternalReferenceIds?.FirstOrDefault(item => item.SystemName == "Dynamics/Case/CaseNumber")?.Identifier;

                // For CRM the subcategory name is the category's raw Value text.
                ticket.SubCategoryName = ticket.Category?.ToString();
            }
            else if (dto.ServiceRequestSource == "Samanage")
            {
                ticket.Status = GetStatusFromString(dto.State);
                ticket.TicketSource = TicketSource.Samanage;

                // The Number lookup two lines below overwrites this, so CaseNumber ends up null
                // whenever that reference is missing, even though Id is set.
                ticket.CaseNumber = dto.Id;
                ticket.SubCategoryName = dto.ExternalReferenceIds?.FirstOrDefault(item => item.SystemName == "Samanage/Incident/SubCategory/Name")?.Identifier;
                ticket.CaseNumber = dto.ExternalReferenceIds?.FirstOrDefault(item => item.SystemName == "Samanage/Incident/Number")?.Identifier;
                // A null TagsList becomes an empty collection; null entries in the list become
                // null tags.
                ticket.Tags = new ObservableCollection<TicketTag>((dto.TagsList ?? Enumerable.Empty<TicketTagDto>()).Select(x => TicketTag.FromDto(x)).ToList());
            }

            ticket.RequesterEmail = dto.RequesterEmail;

            if (DateTime.TryParse(dto.CreateDate, out var createDate))
                ticket.CreatedDate = createDate;
            if (DateTime.TryParse(dto.ResolvedDate, out var resolvedDate))
                ticket.ResolvedDate = resolvedDate;

            if (DateTime.TryParse(dto.ClosedDate, out var closedDate))
                ticket.ClosedDate = closedDate;

            return ticket;
        }

        public static TicketCategory GetCategoryFromString(string value)
        {
            if (value == null)
                return default;

            // Only the two centre-wide codes return their named instances; any other value, e.g.
            // "474057", is wrapped as new TicketCategory("474057"), which still compares equal to
            // the matching named instance.
            switch (value)
            {
                case "929695": // Problems Affecting the entire centre
                    return TicketCategory.ProblemsAffectingTheEntireCentre;
                case "929696": // Requests for the entire centre
                    return TicketCategory.RequestsForTheEntireCentre;
                default:
                    return new TicketCategory(value);
            }
        }

        public static TicketStatus GetStatusFromString(string value)
        {
            if (value == null)
                return default;

            // Exact, case-sensitive match; unlisted values such as "Open" or "closed" fall to the
            // default and become new instances, which TicketStatus equality still matches to
            // TicketStatus.Open and TicketStatus.Closed.
            switch (value)
            {
                case "Closed":
                    return TicketStatus.Closed;
                case "Closed By Centre":
                    return TicketStatus.ClosedByCentre;
                case "Cancelled":
                    return TicketStatus.Cancelled;
                case "Resolved":
                    return TicketStatus.Resolved;
                case "In Progress (with Centre)":
                    return TicketStatus.InProgressWithCentre;
                case "Additional info required":
                    return TicketStatus.AdditionalInfoRequired;
                case "Resolved, please confirm":
                    return TicketStatus.ResolvedPleaseConfirm;
                case "Your response required":
                    return TicketStatus.YourResponseRequired;
                case "9000":
                    return TicketStatus.Id9000;
                case "5000":
                    return TicketStatus.Id5000;
                case "4000":
                    return TicketStatus.Id4000;
                case "7000":
                    return TicketStatus.Id7000;
                default:
                    return new TicketStatus(value);
            }
        }
    }
}
