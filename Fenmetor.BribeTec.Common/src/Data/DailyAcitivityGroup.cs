using System;
using System.Collections.Generic;
namespace Fenmetor.BribeTec.Common.Data
{
    /// <summary>
    /// One day of My Activity: the date and the clock entries recorded on it.
    /// </summary>
    public class DailyAcitivityGroup
    {
        public DateTime Date { get; set; }

        public List<Activity> DailyActivities { get; set; }
    }
}
