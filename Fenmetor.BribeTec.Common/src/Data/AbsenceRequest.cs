/*
 * Converts absence requests between the service-side EmployeeAbsence shape and the local SQLite
 * model, where an AbsenceRequest owns AbsenceRequestDay rows and links to an AbsenceReason through
 * a composite local key. Incoming absences go through FromEmployeeAbsences, which runs the
 * reference translator on each one, maps it, and builds its days with the new request as their
 * parent. Outgoing requests go through ToEmployeeAbsence, which turns each day back into a DTO
 * with ToDto. Each day records half-days as AM and PM flags, which map to the hours 8, 12 and 17
 * in both directions.
 */
using SQLite;
using SQLiteNetExtensions.Attributes;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using Fenmetor.BribeTec.Common.Helpers;

namespace Fenmetor.BribeTec.Common.Data
{
    public class AbsenceRequest
    {
        [PrimaryKey]
        public string Id { get; set; }

        /// <summary>
        /// Reference Id from EmployeeAbsence
        /// </summary>
        [JsonIgnore]
        public string ReferenceId { get; set; }

        public string EmployeeNumber { get; set; }

        public DateTime? StartDate { get; set; }

        public DateTime? EndDate { get; set; }

        public string ReasonId { get; set; }

        [ForeignKey(typeof(AbsenceReason))]
        public string LocalReasonId { get; set; }

        /// <summary>
        /// Joined through LocalReasonId, which holds the composite key built by GetLocalReasonId
        /// rather than the plain ReasonId; SQLiteNetExtensions reads and inserts the reason along
        /// with the request when its children are loaded or inserted.
        /// </summary>
        [ManyToOne("LocalReasonId",
                CascadeOperations = CascadeOperation.CascadeRead | CascadeOperation.CascadeInsert)]
        public AbsenceReason Reason { get; set; }

        [JsonIgnore]
        public string ReasonMessage { get; set; }

        /// <summary>
        /// The days are joined to the request by their AbsenceRequestId column.
        /// </summary>
        [OneToMany("AbsenceRequestId")]
        public ObservableCollection<AbsenceRequestDay> Days { get; set; }

        public float TotalDays { get; set; } = 0;

        public float TotalHours { get; set; } = 0;

        public string Status { get; set; }

        [Ignore, JsonIgnore]
        public string AbsenceRequestLength { get; set; }

        public LeaveRequestUnit LeaveRequestUnit { get; set; }

        [JsonProperty("legalEntity")]
        public string LegalEntityId { get; set; }

        public DateTime CreatedDate { get; set; }

        /// <summary>
        /// When Days is present, only days with at least one half selected count, so a non-null but
        /// empty Days gives false even when the date falls between StartDate and EndDate; dates are
        /// compared on their date part only.
        /// </summary>
        public bool ContainsDate(DateTime date)
        {
            if(Days != null)
            {
                return Days.Any(item => item.Date.Date == date.Date && (item.AM || item.PM));
            }
            // Without day details, the check falls back to the inclusive StartDate..EndDate range,
            // which needs both dates to have values.
            return StartDate.Value.Date <= date.Date && EndDate.Value.Date >= date.Date;
        }
    }

    /// <summary>
    /// One calendar day of a request; AM and PM each stand for a four-hour half of the day.
    /// </summary>
    public class AbsenceRequestDay : ObservableObject
    {
        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }

        [ForeignKey(typeof(AbsenceRequest))]
        public string AbsenceRequestId { get; set; }

        [ManyToOne("AbsenceRequestId")]
        public AbsenceRequest AbsenceRequest { get; set; }

        private DateTime _date;
        public DateTime Date
        {
            // The stored value is returned through DateTimeHelper.AsUtc on every read, while the
            // setter stores the value as given.
            get => Helpers.DateTimeHelper.AsUtc(_date);
            set => SetProperty(ref _date, value);
        }

        private double _totalHours = 0;

        private bool _isWorkingDay;
        public bool IsWorkingDay
        {
            get => _isWorkingDay;
            set => SetProperty(ref _isWorkingDay, value);
        }

        private bool _am = false;
        public bool AM
        {
            get => _am;

            set => SetProperty(ref _am, value);
        }

        private bool _pm = false;
        public bool PM
        {
            get => _pm;

            set => SetProperty(ref _pm, value);
        }

        private bool _isEnabled;
        public bool IsEnabled
        {
            // A day that is not a working day always reads as disabled, whatever was assigned to
            // IsEnabled.
            get => _isEnabled && _isWorkingDay;

            set => SetProperty(ref _isEnabled, value);
        }

        /// <summary>
        /// In this class the getter recomputes the hours from AM and PM on every read and
        /// overwrites the stored field, so a value set through the setter lasts only until the next
        /// read; AM alone gives 4 and both halves give 8.
        /// </summary>
        public virtual double TotalHours
        {
            get
            {
                _totalHours = (AM ? 4 : 0) + (PM ? 4 : 0);
                return _totalHours;
            }
            set => SetProperty(ref _totalHours, value);
        }

        /// <summary>
        /// A parent with nonzero TotalDays produces a half-day entry; AM is set only when Start is
        /// within 0.01 of 8 and PM only when End is within 0.01 of 17, so Start 8 and End 12 gives
        /// AM only.
        /// </summary>
        public static AbsenceRequestDay FromEmployeeAbsenceDay(EmployeeAbsenceDays day, AbsenceRequest parentRequest)
        {
            AbsenceRequestDay newRequestDay;
            if (parentRequest.TotalDays != 0)
            {
                newRequestDay = new AbsenceRequestDay
                {
                    AbsenceRequest = parentRequest,
                    AbsenceRequestId = parentRequest.Id,
                    AM = day.Start > 7.59 && day.Start < 8.01,
                    PM = day.End > 16.59 && day.End < 17.01,
                    Date = day.StartDate,
                    IsWorkingDay = true
                };
            }
            else
            {
                // When TotalDays is zero the request counts in hours, so the day becomes an
                // HourlyAbsenceRequestDay that carries the parent's total hours instead of
                // half-day flags.
                newRequestDay = new HourlyAbsenceRequestDay()
                {
                    AbsenceRequest = parentRequest,
                    AbsenceRequestId = parentRequest.Id,
                    TotalHours = parentRequest.TotalHours,
                    Date = day.StartDate,
                    IsWorkingDay = true
                };
            }

            return newRequestDay;
        }

        /// <summary>
        /// Reverses the half-day mapping: AM only gives 8 to 12, PM only gives 12 to 17, both give
        /// 8 to 17, and neither gives 12 to 12.
        /// </summary>
        public virtual EmployeeAbsenceDays ToDto()
        {
            var dto = new EmployeeAbsenceDays
            {
                StartDate = Helpers.DateTimeHelper.AsUtc(this.Date),
                Start = AM ? 8 : 12,
                End = PM ? 17 : 12
            };
            return dto;
        }

        public virtual bool IsEmpty()
        {
            return !AM && !PM;
        }
    }

    public static class AbsenceRequestExtensions
    {
        /// <summary>
        /// Needs Reason, StartDate and EndDate to be set, because it dereferences them directly;
        /// DayDetails stays null when Days is null, and the status is sent with only its
        /// Description filled.
        /// </summary>
        public static EmployeeAbsence ToEmployeeAbsence(this AbsenceRequest request)
        {
            return new EmployeeAbsence
            {
                EmployeeId = request.EmployeeNumber,
                AbsenceTypeId = request.Reason.Type,
                AbsenceReasonId = request.Reason.ReasonCode,
                StartDate = Helpers.DateTimeHelper.AsUtc(request.StartDate.Value),
                EndDate = Helpers.DateTimeHelper.AsUtc(request.EndDate.Value),
                TotalAbsenceDays = request.TotalDays,
                TotalAbsenceHours = request.TotalHours,
                DayDetails = request.Days?.Select(item => item.ToDto()).ToList(),
                AbsenceStatus = new PublicKeyValuePair { Description = request.Status }
            };
        }

        /// <summary>
        /// Converts each absence one at a time; one that throws is written to debug output and left
        /// out, so the result can be shorter than the input.
        /// </summary>
        public static async Task<IEnumerable<AbsenceRequest>> FromEmployeeAbsences(this IEnumerable<EmployeeAbsence> requests, Helpers.IReferenceTranslator translator)
        {
            var result = new List<AbsenceRequest>();
            foreach (var item in requests)
            {
                try
                {
                    result.Add(await FromEmployeeAbsence(item, translator).ConfigureAwait(false));
                }
                catch (Exception ex)
                {
                    System.Diagnostics.Debug.WriteLine(ex.Message);
                }
            }
            return result;
        }

        /// <summary>
        /// Works like the other overload, and also copies the entitlement type from the matching
        /// absence type set onto each mapped reason.
        /// </summary>
        public static async Task<IEnumerable<AbsenceRequest>> FromEmployeeAbsences(this IEnumerable<EmployeeAbsence> requests, IEnumerable<AbsenceTypeSet> absenceTypeSets, Helpers.IReferenceTranslator translator)
        {
            var result = new List<AbsenceRequest>();
            foreach (var item in requests)
            {
                try
                {
                    var absenceRequest = await FromEmployeeAbsence(item, translator).ConfigureAwait(false);
                    if (absenceRequest.Reason != null)
                    {
                        // Matches on the plain reason id, not the composite local id; when no set
                        // matches, or the sets are null, EntitlementType is overwritten with null.
                        var absenceTypeSet = absenceTypeSets?.FirstOrDefault(x => x.AbsenceRequestReason == absenceRequest.Reason.Id);
                        absenceRequest.Reason.EntitlementType = absenceTypeSet?.AbsenceEntitlementType;
                    }

                    result.Add(absenceRequest);
                }
                catch (Exception ex)
                {
                    System.Diagnostics.Debug.WriteLine(ex.Message);
                }
            }
            return result;
        }

        /// <summary>
        /// Builds one reason for each type set whose AbsenceRequestReason is found among the given
        /// pairs and skips the rest; null type sets give an empty list, and a reason shared by two
        /// types yields two entries with different LocalIds.
        /// </summary>
        public static List<AbsenceReason> MergeAbsenceTypeSetsWithRequestReasouns(this IEnumerable<AbsenceTypeSet> absenceTypeSets, IEnumerable<PublicKeyValuePair> absenceRequestReason)
        {
            var absenceReasons = new List<AbsenceReason>();
            if (absenceTypeSets == null) return absenceReasons;
            foreach (var absenceTypeSet in absenceTypeSets)
            {
                var reason = absenceRequestReason.FirstOrDefault(pair => pair.Id == absenceTypeSet.AbsenceRequestReason);

                if (reason == null)
                    continue;

                var absenceReason = new AbsenceReason()
                {
                    LocalId = GetLocalReasonId(absenceTypeSet.AbsenceRequestType, reason.Id),
                    Id = reason.Id,
                    ReasonCode = reason.Id,
                    Name = reason.Description,
                    Type = absenceTypeSet.AbsenceRequestType,
                    EntitlementType = absenceTypeSet.AbsenceEntitlementType
                };

                absenceReasons.Add(absenceReason);
            }

            return absenceReasons;
        }

        /// <summary>
        /// Joins type and reason with a slash, so "A" and "B" give "A/B"; a null reason id gives
        /// "A/" and a null type gives "/B".
        /// </summary>
        public static string GetLocalReasonId(string absenceTypeId, string absenceReasonId)
        {
            return absenceTypeId + '/' + absenceReasonId;
        }

        /// <summary>
        /// The translator is awaited on the absence before it is read, so the mapping sees the
        /// translated references.
        /// </summary>
        private static async Task<AbsenceRequest> FromEmployeeAbsence(EmployeeAbsence absence, Helpers.IReferenceTranslator translator)
        {
            await translator.TranslateReferences(absence).ConfigureAwait(false);

            return FromEmployeeAbsence(absence);
        }

        private static AbsenceRequest FromEmployeeAbsence(EmployeeAbsence absence)
        {
            // This key is built even when the reason is missing, giving a value such as "TYPE/"
            // while ToAbsenceReason returns null.
            var localReasonId = GetLocalReasonId(absence.AbsenceTypeId, absence.AbsenceReason?.Id);

            var newRequest = new AbsenceRequest
            {
                StartDate = absence.StartDate,
                EndDate = absence.EndDate,
                TotalDays = absence.TotalAbsenceDays,
                TotalHours = absence.TotalAbsenceHours,
                Status = absence.AbsenceStatus?.Description,
                ReasonId = absence.AbsenceReason?.Id,
                LocalReasonId = localReasonId,
                ReasonMessage = absence.AbsenceReason?.Description,
                Reason = ToAbsenceReason(absence),
                EmployeeNumber = absence.EmployeeId,
                Id = absence.Id,
                CreatedDate = absence.CreateDate
            };

            // The days are filled after the request exists, because each day reads the parent's Id
            // and TotalDays and keeps a reference to it.
            newRequest.Days = absence.DayDetails?.Select(day => AbsenceRequestDay.FromEmployeeAbsenceDay(day, newRequest))
                                                  .ToObservableCollection();

            return newRequest;
        }

        /// <summary>
        /// Returns null unless both the absence type and the reason id are present; the code and
        /// the id both take the reason's Id.
        /// </summary>
        private static AbsenceReason ToAbsenceReason(EmployeeAbsence absence)
        {
            if (absence.AbsenceTypeId == null || absence.AbsenceReason?.Id == null)
            {
                return null;
            }

            var localReasonId = GetLocalReasonId(absence.AbsenceTypeId, absence.AbsenceReason?.Id);

            return new AbsenceReason
            {
                LocalId = localReasonId,
                Id = absence.AbsenceReason?.Id,
                ReasonCode = absence.AbsenceReason?.Id,
                Name = absence.AbsenceReason?.Description, 
                Type = absence.AbsenceTypeId
            };
        }
    }

}
