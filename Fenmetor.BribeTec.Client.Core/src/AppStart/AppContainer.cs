/*
 * Holds the app-wide Autofac container in one settable static property.
 */
using Autofac;

namespace Fenmetor.BribeTec.Client.Core.AppStart
{
    public static class AppContainer
    {
        public static IContainer Container { get; set; }
    }

}
