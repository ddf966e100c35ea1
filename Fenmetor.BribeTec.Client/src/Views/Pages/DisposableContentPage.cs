/*
 * On its first Dispose the page clears its binding context and marks itself disposed; any later
 * call does nothing.
 */
using Fenmetor.BribeTec.Common;
using Xamarin.Forms;

namespace Fenmetor.BribeTec.Client.Views.Pages
{
    public abstract class DisposableContentPage : ContentPage, IDisposableExtended
    {
        public bool IsDisposed { get; private set; }

        public virtual void Dispose()
        {
            if (!IsDisposed)
            {
                BindingContext = null;
                IsDisposed = true;
            }
        }
    }
}
