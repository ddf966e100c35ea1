/*
 * Builds an Autofac dependency container and a configuration object the same way: create a fresh
 * builder, fill it through a registration hook, then build it.
 */
using System.Diagnostics.CodeAnalysis;
using Autofac;
using Fenmetor.BribeTec.Common.Services.Configuration;

namespace Fenmetor.BribeTec.Client.AppStart
{
    [ExcludeFromCodeCoverage]
    public partial class AppSetup
    {
        /// <summary>
        /// Each call starts from a new ContainerBuilder, so registrations from one call do not
        /// carry into the next.
        /// </summary>
        public virtual IContainer CreateContainer()
        {
            var builder = new ContainerBuilder();
            RegisterDependencies(builder);
            return builder.Build();
        }

        /// <summary>
        /// This follows the same pattern as CreateContainer: AddConfigurations fills a fresh
        /// builder before Build is called.
        /// </summary>
        protected virtual IConfiguration CreateConfigurations()
        {
            var builder = new ConfigurationBuilder();
            AddConfigurations(builder);
            return builder.Build();
        }
    }
}
