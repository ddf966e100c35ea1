/*
 * Termination reasons, coded from 1000 to 6000 in steps of 1000.
 */
namespace Fenmetor.BribeTec.Common.Data
{
    public enum TerminationType
    {
        ClientTermination = 1000,
        InternalProcess = 2000,
        ContractBreach = 3000,
        FullCancellation = 4000,
        EarlyTermination = 5000,
        CentreClosure = 6000,
    }
}
