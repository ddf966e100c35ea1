/*
 * Resolves services from the application's Autofac container, each call inside a fresh child
 * lifetime scope that is disposed before returning; while no container exists, default(T) is
 * returned.
 */
#nullable enable

using System.Diagnostics.CodeAnalysis;
using Autofac;
using Fenmetor.BribeTec.Client.Core.AppStart;
using Fenmetor.BribeTec.Common.Services;

namespace Fenmetor.BribeTec.Client.Services
{
    [ExcludeFromCodeCoverage]
    public class ContainerProvider : IContainerProvider
    {
        public T Resolve<T>()
        {
            if (AppContainer.Container == null)
            {
                return default!;
            }

            // Components owned by this scope are disposed with it, so only instances that need no
            // disposal or are held by the root container remain usable.
            using (ILifetimeScope scope = AppContainer.Container.BeginLifetimeScope())
            {
                return scope.Resolve<T>();
            }
        }

        public T ResolveKeyed<T>(string key)
        {
            if (AppContainer.Container == null)
            {
                return default!;
            }

            using (ILifetimeScope scope = AppContainer.Container.BeginLifetimeScope())
            {
                return scope.ResolveKeyed<T>(key);
            }
        }
    }
}
