namespace Fenmetor.BribeTec.Client.Core.ViewModels.Billing
{
    /// <summary>
    /// Invoice type codes carried by forward charges (ForwardCharge.InvoiceTypeId). Only the
    /// early termination charge is told apart: upcoming billing stops listing charges after it.
    /// </summary>
    public enum InvoiceType
    {
        EarlyTerminationCharge = 5000
    }
}
