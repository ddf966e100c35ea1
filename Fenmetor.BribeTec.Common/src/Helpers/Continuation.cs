/*
 * Holds paging state: a fixed page size plus a settable token, token-used flag and next page
 * number.
 */
namespace Fenmetor.BribeTec.Common.Helpers
{
    public class Continuation
    {
        public Continuation(int pageSize) => PageSize = pageSize;

        public int PageSize { get; }

        public bool IsTokenUsed { get; set; }
        public string Token { get; set; }
        public int NextPage { get; set; }
    }
}
