/*
 * Caches BreMetadataBase metadata, exposes it, returns it as a requested derived type, and clears
 * it.
 */
using Fenmetor.BribeTec.Common.BusinessRuleEngine;

namespace Fenmetor.BribeTec.Common.Services
{
    public interface IMetadataService
    {
        BreMetadataBase Metadata { get; }
        void CacheMetadata(BreMetadataBase metadata);
        T GetCachedMetadata<T>() where T : BreMetadataBase;
        void ClearMetadata();
    }
}
