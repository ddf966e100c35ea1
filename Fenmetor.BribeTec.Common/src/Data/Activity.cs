/*
 * Maps a day-status DTO to a timeline Activity that holds a single time of day and a Position
 * slot. The status string is converted to the DayStatus enum through its description, and Leave
 * and Sick are flagged as out of office.
 */
using System;
using System.Collections.Generic;

namespace Fenmetor.BribeTec.Common.Data
{
    public class Activity
    {
        public string Id { get; set; }
        public DateTime Date { get; set; }

        public IEnumerable<TimeSpan?> Times { get; set; }
        public DayStatus DayStatus { get; set; }

        public bool IsOutOfOffice { get; set; }


        public int Position { get; set; }

        /// <summary>
        /// Returns null for a null DTO.
        /// </summary>
        public static Activity FromDto(EmployeeDayStatus dto)
        {
            if (dto == null)
                return null;

            // StatusDate is split into two parts: its date part goes to Date and its time of day
            // becomes the only entry in Times.
            var newActivity = new Activity
            {
                Id = dto.Id,
                Times = new List<TimeSpan?>
                            {
                                dto.StatusDate.TimeOfDay
                            },
                Date = dto.StatusDate.Date,
                IsOutOfOffice = dto.DayStatusId == Fenmetor.BribeTec.Common.Data.DayStatus.Leave.GetDescription() ||
                                dto.DayStatusId == Fenmetor.BribeTec.Common.Data.DayStatus.Sick.GetDescription(),
                DayStatus = dto.DayStatusId.GetEnumValueFromDescription<Fenmetor.BribeTec.Common.Data.DayStatus>()
            };

            // Clock-in and at-work statuses get 1, lunch gets 2, clock-out gets 4, and every other
            // status gets 0.
            switch (newActivity.DayStatus)
            {
                case Data.DayStatus.AtWork:
                case Data.DayStatus.CanClockIn:
                case Data.DayStatus.UsaClockIn:
                    newActivity.Position = 1;
                    break;
                case Data.DayStatus.CanLunch:
                case Data.DayStatus.UsaLunch:
                    newActivity.Position = 2;
                    break;
                case Data.DayStatus.CanClockOut:
                case Data.DayStatus.UsaClockOut:
                    newActivity.Position = 4;
                    break;
                default:
                    newActivity.Position = 0;
                    break;
            }

            return newActivity;
        }
    }
}
