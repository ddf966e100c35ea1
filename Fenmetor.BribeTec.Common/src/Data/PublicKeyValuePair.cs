/*
 * Holds a keyed description row, grouped under Set and stored in SQLite with a local auto-numbered
 * key kept apart from Id.
 */
using Newtonsoft.Json;
using SQLite;
using SQLiteNetExtensions.Attributes;

namespace Fenmetor.BribeTec.Common.Data
{
	public class PublicKeyValuePair
    {
		[PrimaryKey, AutoIncrement, JsonIgnore]
		public int PrimaryKey { get; set; }

		public string Id { get; set; }

		/// <summary>
		/// Local grouping value only, hidden from JSON.
		/// </summary>
		[JsonIgnore]
		public string Set { get; set; }

		public string Description { get; set; }

		public bool IsDeleted { get; set; }
	}
}
