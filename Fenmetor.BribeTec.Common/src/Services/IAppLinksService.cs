/*
 * Handles an incoming application link, given as a Uri, asynchronously.
 */
using System;
using System.Threading.Tasks;

namespace Fenmetor.BribeTec.Common.Services
{
    public interface IAppLinksService
    {
        Task HandleAppLink(Uri link);
    }
}
