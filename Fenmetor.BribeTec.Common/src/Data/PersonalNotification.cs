/*
 * Stores a notification as a SQLite row with an auto-incremented NotificationId, along with its
 * category, time, viewed flag and whether it accepts user interaction.
 */
using System;
using System.Windows.Input;
using Fenmetor.BribeTec.Common.Helpers;
using SQLite;

namespace Fenmetor.BribeTec.Common.Data
{
    public class PersonalNotification
    {
        #region Public Properties

        [PrimaryKey, AutoIncrement]
        public int NotificationId { get; set; }

        public string Title { get; set; }

        public string Description { get; set; }

        public CategoryType CategoryType { get; set; }

        public NotificationSubCategory NotificationCategory { get; set; }        

        public DateTime Time { get; set; }

        public bool IsUserInteractionEnabled { get; set; }

        public bool IsViewed { get; set; }

        /// <summary>
        /// Not persisted, so rows read back from SQLite have a null command until one is assigned
        /// again.
        /// </summary>
        [Ignore]
        public ICommand ActionCommand { get; set; }

        /// <summary>
        /// Recomputed from Time on every read, so the text changes as time passes while Time stays
        /// fixed.
        /// </summary>
        public string TimeAgo => DateTimeHelper.TimeAgo(Time);

        #endregion Public Properties
    }
}
