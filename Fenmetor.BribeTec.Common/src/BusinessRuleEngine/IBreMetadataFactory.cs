/*
 * Builds metadata of a requested BreMetadataBase-derived type from one template.
 */
namespace Fenmetor.BribeTec.Common.BusinessRuleEngine
{
    public interface IBreMetadataFactory
    {
        T CreateMetadata<T>(BreTemplateDto dto)
            where T : BreMetadataBase;
    }
}
