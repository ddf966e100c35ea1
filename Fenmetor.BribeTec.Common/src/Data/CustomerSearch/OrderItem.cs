namespace Fenmetor.BribeTec.Common.Data.CustomerSearch
{
    /// <summary>
    /// Renders one sort term as the field name, with " desc" appended when IsAscending is false.
    /// </summary>
    public class OrderItem
	{
	    public Field Field { get; set; }
		public bool IsAscending { get; set; } = true;

		public override string ToString()
		{
		    string fieldName = Field.ToString();
		    return IsAscending ? fieldName : fieldName + " desc";
		}
	}
}
