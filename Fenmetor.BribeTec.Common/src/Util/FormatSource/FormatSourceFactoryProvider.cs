/*
 * Static slot for the shared format source factory; it is null until something assigns it.
 */
using Fenmetor.BribeTec.Common.Util.FormatSource;

namespace Fenmetor.BribeTec.Common.Util.FormatSource
{
    public static class FormatSourceFactoryProvider
    {
        public static IFormatSourceFactory Factory { get; set; }
    }
}
