/*
 * Holds a calendar column's title and start date, plus an end date that stays null unless passed
 * to the constructor.
 */
namespace Fenmetor.BribeTec.Common.Data
{
    using System;

    public class InventoryCalendarColumn
    {
        public InventoryCalendarColumn(string title, DateTime dateTime, DateTime? endDate = null)
        {
            Title = title;
            DateTime = dateTime;
            EndDate = endDate;
        }

        public string Title { get; set; }

        public DateTime DateTime { get; set; }

        public DateTime? EndDate { get; set; }
    }
}
