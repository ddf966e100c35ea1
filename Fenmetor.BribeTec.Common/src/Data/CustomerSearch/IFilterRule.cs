namespace Fenmetor.BribeTec.Common.Data.CustomerSearch
{
  /// <summary>
  /// Provides a common interface for filtering queries.
  /// </summary>
  public interface IFilterRule
  {
    /// <summary>
    /// Create a string containing the search (filter) criteria.
    /// </summary>
    /// <returns>Search criteria string.</returns>
    string ProcessRule();
  }
}
