using System.Threading.Tasks;

namespace Fenmetor.BribeTec.Common.Services
{
    /// <summary>
    /// Searches help articles and records whether an article helped.
    /// </summary>
    public interface IGlobalHelpService
    {
        /// <summary>
        /// Gets the suggestions
        /// </summary>
        /// <param name="query">Query</param>
        /// <returns>A <see cref="Task{SearchResults}"/></returns>
        Task<SearchResults> GetSuggestions(string query);

        /// <summary>
        /// Sends the feedback
        /// </summary>
        /// <param name="articleId">Article ID</param>
        /// <param name="feedback">Boolean indicating whether the article was helpful or not</param>
        /// <returns></returns>
        Task SendFeedback(string articleId, bool feedback);
    }
}
