using System.Threading.Tasks;

namespace Fenmetor.BribeTec.Common.Helpers
{
    /// <summary>
    /// Generic over any entity type, with no constraint, so implementations decide which members
    /// hold references.
    /// </summary>
    public interface IReferenceTranslator
    {
        /// <summary>
        /// Add name attribute to IDs that needs to be resolved
        /// </summary>
        Task TranslateReferences<TEntity>(TEntity entity);
    }
}
