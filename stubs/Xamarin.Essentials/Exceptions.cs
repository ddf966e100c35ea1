// Stand-in for Xamarin.Essentials' FeatureNotSupportedException, FeatureNotEnabledException and
// PermissionException (its netstandard build only throws), written from the caller Geolocator.cs,
// which catches them; nothing in the stand-in throws them.
using System;

namespace Xamarin.Essentials
{
    public class FeatureNotSupportedException : Exception
    {
    }

    public class FeatureNotEnabledException : Exception
    {
    }

    public class PermissionException : Exception
    {
    }
}
