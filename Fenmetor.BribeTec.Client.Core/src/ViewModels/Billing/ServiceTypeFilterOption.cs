/*
 * Filter choices for service types: all, one-off or recurring.
 */
namespace Fenmetor.BribeTec.Client.Core.ViewModels.Billing
{
    public enum ServiceTypeFilterOption
    {
        All,
        OneOff,
        Recurring,
    }
}
