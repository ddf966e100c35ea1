using Fenmetor.BribeTec.Common.BusinessRuleEngine;
using Fenmetor.BribeTec.Common.Services;

namespace Fenmetor.BribeTec.Client.Core.Services
{
    /// <summary>
    /// The metadata service is responsible for storing the Metadata on a per session basis
    /// </summary>
    public class MetadataService : IMetadataService
    {
        /// <summary> The metadata </summary>
        private BreMetadataBase _metadata;

        /// <summary>
        /// Returns the current metadata
        /// </summary>
        public BreMetadataBase Metadata => _metadata;

        /// <summary>
        /// Takes a passed metadata object and caches it for this session.
        /// </summary>
        /// <param name="metadata">The object</param>
        public void CacheMetadata(BreMetadataBase metadata)
        {
            // Replaces any earlier value, so only the latest metadata is held; passing null has
            // the same effect as ClearMetadata.
            _metadata = metadata;
        }

        /// <summary>
        /// Retrieve the cached metadata (in this session)
        /// </summary>
        /// <typeparam name="T">The type of object</typeparam>
        /// <returns>The object being returned</returns>
        public T GetCachedMetadata<T>() where T : BreMetadataBase
        {
            // Returns null when nothing is cached or the cached object is not a T, so callers must
            // check for null.
            return _metadata as T;
        }

        /// <summary>
        /// clears any cached metadata
        /// </summary>
        public void ClearMetadata()
        {
            // Later calls to GetCachedMetadata return null until CacheMetadata is called again.
            _metadata = null;
        }
    }
}
