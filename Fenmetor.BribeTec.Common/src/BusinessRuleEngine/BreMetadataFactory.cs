/*
 * Creates metadata objects by reflection, so T needs a public constructor that accepts a single
 * template dto.
 */
using System;

namespace Fenmetor.BribeTec.Common.BusinessRuleEngine
{
    public class BreMetadataFactory : IBreMetadataFactory
    {
        public T CreateMetadata<T>(BreTemplateDto dto)
            where T : BreMetadataBase
        {
            return (T)Activator.CreateInstance(typeof(T), dto);
        }
    }
}
