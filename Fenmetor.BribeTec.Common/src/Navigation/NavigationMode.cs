/*
 * Lists navigation modes. Push (0) is the default value.
 */
namespace Fenmetor.BribeTec.Common.Navigation
{
    public enum NavigationMode
    {
        Push,

        PushModal,

        Replace,

        Back,

        New,

        Refresh
    }
}
