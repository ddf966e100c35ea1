/*
 * Expands an absence request into one request per working day, or passes it through as a single
 * request when it has no day list or only records hours. The method is a lazy iterator, so nothing
 * runs, including the change to the input's ReferenceId, until the result is enumerated. A null
 * request yields an empty sequence.
 */
namespace Fenmetor.BribeTec.Client.Core.Helpers
{
    using System;
    using System.Collections.Generic;
    using Fenmetor.BribeTec.Common.Data;
    using Fenmetor.BribeTec.Common.Helpers;

    public static class AbsenceRequestHelper
    {
        public static IEnumerable<AbsenceRequest> SplitPerDay(AbsenceRequest request)
        {
            if (request == null)
            {
                yield break;
            }

            // The request is hours-only when it has zero days but nonzero hours. In that case, and
            // when there is no day list, the input object itself is yielded with ReferenceId
            // pointing to its own Id.
            if (request.Days == null || (request.TotalDays == 0.0f && request.TotalHours != 0.0f))
            {
                request.ReferenceId = request.Id;
                yield return request;
            }
            else if (request.Days != null)
            {
                foreach (var day in request.Days)
                {
                    if (!day.IsWorkingDay)
                    {
                        continue;
                    }

                    // Each generated request gets a fresh Guid Id and points back to the original
                    // through ReferenceId. A day with both AM and PM counts as 1.0 day and 8
                    // hours. Any other working day, even one with neither half set, counts as 0.5
                    // day and 4 hours.
                    yield return new AbsenceRequest
                    {
                        Id = Guid.NewGuid().ToString(),
                        EmployeeNumber = request.EmployeeNumber,
                        ReferenceId = request.Id,
                        Reason = request.Reason,
                        ReasonId = request.ReasonId,
                        LocalReasonId = request.LocalReasonId,
                        ReasonMessage = request.ReasonMessage,
                        Status = request.Status,
                        StartDate = day.Date.AsUtc(),
                        EndDate = day.Date.AsUtc(),
                        TotalDays = day.AM && day.PM ? 1.0f : 0.5f,
                        TotalHours = day.AM && day.PM ? 8.0f : 4.0f
                    };
                }
            }
        }
    }
}
