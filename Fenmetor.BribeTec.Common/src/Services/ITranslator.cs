/*
 * Returns a translated string for a given key.
 */
namespace Fenmetor.BribeTec.Common.Services
{
    public interface ITranslator
    {       
        string Translate(string key);        
    }
}
