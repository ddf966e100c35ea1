/*
 * Resolves an IFormatSource from a generic type argument or from a Type object at runtime.
 */
using System;

namespace Fenmetor.BribeTec.Common.Util.FormatSource
{
    public interface IFormatSourceFactory
    {
        IFormatSource GetFormatSource<T>();

        IFormatSource GetFormatSource(Type requestedFormatType);
    }
}
