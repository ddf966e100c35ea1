using System;
using System.Collections.Generic;
using Fenmetor.BribeTec.Common.Data;

namespace Fenmetor.BribeTec.Client.Core.ViewModels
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
