/*
 * Hands out the format source for a requested type; DateTime is the only type handled.
 */
using System;
using Fenmetor.BribeTec.Common.Util.FormatSource;

namespace Fenmetor.BribeTec.Common.Util.FormatSource
{
    public class FormatSourceFactory : IFormatSourceFactory
    {
        public IFormatSource GetFormatSource<T>()
        {
            return GetFormatSource(typeof(T));
        }

        public IFormatSource GetFormatSource(Type requestedFormatType)
        {
            if (requestedFormatType == typeof(DateTime))
            {
                return new DateTimeFormatSource();
            }

            // Any other type throws a plain Exception naming the type; for example, int gives
            // "There is no format of type Int32".
            throw new Exception($"There is no format of type {requestedFormatType.Name}");
        }
    }
}
