/*
 * Creates API clients for an access token and an API name, optionally with a request timeout.
 */
using System;

namespace Fenmetor.BribeTec.Client.Core.Services.Proton
{
    public interface IApiFactory
    {
        IProtonClient GetClient(string accessToken, string apiName);

        IProtonClient GetClient(string accessToken, string apiName, TimeSpan timeout);
    }
}
