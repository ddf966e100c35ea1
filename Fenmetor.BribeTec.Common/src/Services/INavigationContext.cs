using Fenmetor.BribeTec.Common.Data;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Fenmetor.BribeTec.Common.Services
{
    /// <summary>
    /// Stores view models and recent selections for each context type, so screens can restore them.
    /// </summary>
    public interface INavigationContext
    {
        /// <summary>
        /// Retrieves the view instances for the provided model type from the nav context.
        /// </summary>
        /// <typeparam name="T">The type of model view to retrieve</typeparam>
        /// <param name="contextType"></param>
        /// <returns>Asynchronous method</returns>
        Task<T> GetViewContext<T>(ContextType contextType) where T : class;

        /// <summary>
        /// Saves a view model into the navigation context
        /// </summary>
        /// <typeparam name="T">The type being stored</typeparam>
        /// <param name="contextItem">The instance of the type to store</param>
        /// <param name="contextType">What context the view model should be assigned to</param>
        /// <returns>Asynchronous method</returns>
        Task SaveViewContext<T>(T contextItem, ContextType contextType);

        /// <summary>
        /// Gets the recently selected items for an entity
        /// </summary>
        /// <typeparam name="TEntity">The type of entity to retrieve</typeparam>
        /// <returns>Collection of selected items for a given entity type</returns>
        Task<IEnumerable<TEntity>> RetrieveRecentlySelectedItems<TEntity>(ContextType contextType);
    }
}
