/*
 * Fills the paired properties on an entity that are marked with ReferenceAttribute. One property
 * holds a reference id and the other a PublicKeyValuePair, and whichever side is empty is looked
 * up in reference values fetched from the API. Values are fetched once per key type and cached in
 * memory for the translator's lifetime, with a single-slot semaphore serializing the check and the
 * fetch. TranslateReferences walks the entity's properties and calls TranslateReferenceProperty
 * for each marked one.
 */
namespace Fenmetor.BribeTec.Client.Core.Services.Proton
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Reflection;
    using System.Threading;
    using System.Threading.Tasks;
    using Fenmetor.BribeTec.Common.Data;
    using Fenmetor.BribeTec.Common.Helpers;
    using Fenmetor.BribeTec.Common.Services;
    using System.Diagnostics.CodeAnalysis;

    public class ReferenceTranslator: IReferenceTranslator
    {
        private readonly IApiService _apiService;

        private readonly Dictionary<string, IEnumerable<PublicKeyValuePair>> _memoryCache =
            new Dictionary<string, IEnumerable<PublicKeyValuePair>>();

        /// <summary>
        /// With one slot, only one caller checks or fills the cache at a time, and the API fetch
        /// runs while the slot is held, so callers for other key types wait too.
        /// </summary>
        private readonly SemaphoreSlim _semaphore = new SemaphoreSlim(1);

        public ReferenceTranslator(IApiService apiService)
        {
            _apiService = apiService;
        }

        public async Task TranslateReferenceProperty<TEntity>(PropertyInfo sourceProperty,
            PropertyInfo targetProperty, TEntity entity, string keyType)
        {
            IEnumerable<PublicKeyValuePair> keyValueReferences;

            await _semaphore.WaitAsync();

            try
            {
                // If the fetch throws, nothing is cached and finally still releases the semaphore,
                // so the next call for that key type tries again.
                if (!_memoryCache.ContainsKey(keyType))
                {
                   _memoryCache[keyType] = await _apiService.GetReferenceValues(keyType).ConfigureAwait(false);
                }

                // Read under the lock; entries are only ever added, so once present a key type's
                // list stays put.
                keyValueReferences = _memoryCache[keyType];
            }
            finally
            {
                _semaphore.Release();
            }

            // Without a target property the call only warms the cache.
            if (targetProperty != null)
            {
                var sourceValue = sourceProperty.GetValue(entity)?.ToString();
                var targetValue = targetProperty.GetValue(entity) as PublicKeyValuePair;

                // With the target set and no source value, the source is restored from the
                // reference whose Description matches. If nothing matches, both properties are
                // left as they were.
                if (targetValue != null && string.IsNullOrEmpty(sourceValue))
                {
                    var keyValuePairValue =
                        keyValueReferences.FirstOrDefault(item => item.Description == targetValue.Description);

                    if (keyValuePairValue != null)
                    {
                        sourceProperty.SetValue(entity, keyValuePairValue.Id);
                        targetProperty.SetValue(entity, keyValuePairValue);
                    }
                }
                else if (sourceValue != null && targetValue == null)
                {
                    // With a source value and no target, the target is looked up by Id, compared
                    // as text; an int source 5 matches Id "5". No match leaves the target null. If
                    // both sides are already set, nothing changes.
                    var keyValuePairValue =
                        keyValueReferences.FirstOrDefault(item => item.Id == sourceValue);
                    targetProperty.SetValue(entity, keyValuePairValue);
                }
            }
        }

        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
        [SuppressMessage("Microsoft.Design", "S2486: Generic exceptions should not be ignored")]
        public async Task TranslateReferences<TEntity>(TEntity entity)
        {
            // Properties come from the static type TEntity, not the entity's runtime type.
            var entityType = typeof(TEntity);
            var properties = entityType.GetRuntimeProperties();

            foreach (var property in properties)
            {
                var customAttribute = property.CustomAttributes.FirstOrDefault(item =>
                    item.AttributeType == typeof(ReferenceAttribute));

                if (customAttribute == null)
                {
                    continue;
                }

                // The attribute's first constructor argument is the key type, and the second names
                // the paired property. If no property has that exact name, targetProperty is null.
                var keyType = customAttribute.ConstructorArguments[0].Value.ToString();
                var propertyName = customAttribute.ConstructorArguments[1].Value.ToString();
                var targetProperty = properties.FirstOrDefault(item => item.Name == propertyName);

                // Any exception for one property is swallowed, so the remaining marked properties
                // are still translated.
                try
                {
                    await TranslateReferenceProperty(property, targetProperty, entity, keyType).ConfigureAwait(false);
                }
                catch (Exception)
                {
                    
                }
                
            }
        }
    }
}
