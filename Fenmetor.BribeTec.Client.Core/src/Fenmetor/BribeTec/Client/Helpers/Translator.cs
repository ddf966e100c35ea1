using Autofac;
using Fenmetor.BribeTec.Client.Core.AppStart;
using Fenmetor.BribeTec.Common.Services;

namespace Fenmetor.BribeTec.Client.Helpers
{
    /// <summary>
    /// The app's ITranslator for code that the container does not build (XAML markup extensions,
    /// converters). Null until the container exists.
    /// </summary>
    public static class Translator
    {
        public static ITranslator Instance => AppContainer.Container?.Resolve<ITranslator>();
    }
}
