/*
 * An IDisposable that also reports whether it has been disposed.
 */
using System;

namespace Fenmetor.BribeTec.Common
{
    public interface IDisposableExtended : IDisposable
    {
        bool IsDisposed { get; }
    }
}
