/*
 * Optional mode argument for IProtonClient reads, with values 0 to 2.
 */
namespace Fenmetor.BribeTec.Client.Core.Services.Proton
{
    public enum RequestMode
    {
        Info = 0,
        Normal = 1,
        Extended = 2
    }
}
