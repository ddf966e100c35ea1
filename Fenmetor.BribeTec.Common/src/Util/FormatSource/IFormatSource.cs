/*
 * Supplies format strings, through a parameterless overload or one taking a format name.
 */
namespace Fenmetor.BribeTec.Common.Util.FormatSource
{
    public interface IFormatSource
    {
        string GetFormat();

        string GetFormat(string formatName);
    }
}
