using System;
using SQLite;

namespace Fenmetor.BribeTec.Common.Data
{
    /// <summary>
    /// A recently chosen context object (centre, company, ...) kept as JSON in SQLite. The key joins
    /// the context type and the object id, so saving the same object again replaces its row, and
    /// objects without an id share one row per context type.
    /// </summary>
    public class CachedContext
    {
        [PrimaryKey]
        public string Key
        {
            get => $"{ContextType}:{ContextObjectId}";
            set { }
        }

        public string ContextObjectId { get; set; }

        public ContextType ContextType { get; set; }

        public string ContextSerialized { get; set; }

        public DateTime CustomerSelected { get; set; }

        public DateTime TimeStamp { get; set; }
    }
}
