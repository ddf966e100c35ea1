/*
 * Describes an object that gives context. Id and Name can be set, while LocationNumber,
 * FormattedDescription and CountryName are read-only.
 */
namespace Fenmetor.BribeTec.Common.Data.Common
{
	public interface IContextObject
	{
		string Id { get; set; }
		string LocationNumber { get; }
		string Name { get; set; }
		string FormattedDescription { get; }
		string CountryName { get; }
    }
}
