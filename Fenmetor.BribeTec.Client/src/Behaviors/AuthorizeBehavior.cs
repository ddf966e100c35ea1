/*
 * Restyles a view whose module is not among the signed-in user's authorized modules. On attach, it
 * reads the user from the service registered as LocalStore. If no module matches Id, it copies
 * each setter of UnauthorizedStyle onto the view.
 */
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using Autofac;
using Fenmetor.BribeTec.Client.Core.AppStart;
using Fenmetor.BribeTec.Common.Data.Service;
using Fenmetor.BribeTec.Common.Services;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Module = Fenmetor.BribeTec.Common.Data.Service.Module;

namespace Fenmetor.BribeTec.Client.Behaviors
{
    [ExcludeFromCodeCoverage]
    public class AuthorizeBehavior : Behavior<View>
    {
        private readonly IApiService _localApiService;

        public string Id { get; set; }
        public Style UnauthorizedStyle { get; set; }

        public AuthorizeBehavior()
        {
            using (var scope = AppContainer.Container.BeginLifetimeScope())
            {
                _localApiService = scope.ResolveNamed<IApiService>("LocalStore");
            }
        }

        /// <summary>
        /// This is null when the service, its user or the module list is missing, and in that case
        /// OnAttachedTo leaves the view unchanged.
        /// </summary>
        private IList<Module> AuthorizedModules { get => _localApiService?.User?.AuthorizedModules; }

        protected override void OnAttachedTo(View bindable)
        {
            if ((AuthorizedModules == null) || (UnauthorizedStyle == null))
            {
                return;
            }

            // Matching is by exact Id equality, and any match leaves the view as it is.
            var authorized = AuthorizedModules.Any(x => x.Id == Id);
            if (authorized)
                return;

            foreach (var setter in UnauthorizedStyle.Setters)
            {
                bindable.SetValue(setter.Property, setter.Value);
            }
            base.OnAttachedTo(bindable);
        }
    }
}
