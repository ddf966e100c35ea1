/*
 * Two flags for a job's state: whether it has finished and whether it succeeded.
 */
namespace Fenmetor.BribeTec.Common.Data.Service
{
    public class CoreApiJobStatus
    {
        public bool Complete { get; set; }

        public bool Successful { get; set; }
    }
}
