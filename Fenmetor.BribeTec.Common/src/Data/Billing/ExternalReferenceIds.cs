namespace Fenmetor.BribeTec.Common.Data.Billing
{
    /// <summary>
    /// A single identifier of this booking, held under the named system.
    /// </summary>
    public class ExternalReferenceIds
    {
        public string SystemName { get; set; }

        public string Identifier { get; set; }
    }
}
