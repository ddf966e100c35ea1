/*
 * Has a single call that terminates the running application.
 */
namespace Fenmetor.BribeTec.Common.Services
{
    public interface ICloseApplication
    {
        void TerminateApplication();
    }
}
