namespace Fenmetor.BribeTec.Common.Data.AmendAgreement.Enum
{
    /// <summary>
    /// Lists the sources of an agreement. None (0) is the default value, and Automatic through
    /// Customer take 1 to 5.
    /// </summary>
    public enum AgreementSource
    {
        None=0,
        Automatic,
        Proactive,
        Reactive,
        Fenmetor,
        Customer
	}
}
