/*
 * Selectable item that adds a display name for a language.
 */
namespace Fenmetor.BribeTec.Common.Data
{
    public class Language
        : SelectableItem
    {
        public string Name { get; set; }
    }
}
