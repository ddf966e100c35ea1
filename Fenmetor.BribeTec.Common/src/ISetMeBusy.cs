using System.Threading.Tasks;

namespace Fenmetor.BribeTec.Common
{
    /// <summary>
    /// Provides the means to fire an event internal to a ViewModel
    /// that an external object such as a View can listen to.
    /// </summary>
    /// <remarks>
    /// This interface exists as a work-around to the development limitation
    /// with the version of XF used (earlier than 4.0) that didn't provide a
    /// means for a ViewModel to communicate to a View using a binding to the
    /// View.  The View does provide its ViewModel property which allows for
    /// access to the ViewModel.  Each ViewModel that wishes to set the busy
    /// animation on its parent view can implement this interface.
    /// </remarks>
    public interface ISetMeBusy
    {
        /// <summary>
        /// Asynchronously trigger the use of the busy animation.
        /// </summary>
        /// <param name="busy">a value indicating the painting of the busy animation should be initiated or terminated</param>
        /// <returns>the awaited task</returns>
        Task SetMeBusy(bool busy);
    }
}
