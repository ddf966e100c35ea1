namespace Fenmetor.BribeTec.Common.Data
{
    /// <summary>
    /// Answer of the efile download-token request. No caller in the code reads a member of it, so
    /// it carries none.
    /// </summary>
    public class EfileDownloadToken
    {
    }
}
