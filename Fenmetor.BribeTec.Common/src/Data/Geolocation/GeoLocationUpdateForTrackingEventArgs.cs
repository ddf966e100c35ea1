/*
 * Event data carrying one flag, fixed at construction, that tells handlers whether the user's
 * location should be submitted.
 */
using System;

namespace Fenmetor.BribeTec.Common.Data.Geolocation
{
    public class GeoLocationUpdateForTrackingEventArgs : EventArgs
    {
        public GeoLocationUpdateForTrackingEventArgs(bool submitLocaion)
        {
            SubmitUserLocation = submitLocaion;
        }
        public bool SubmitUserLocation { get; }
    }
}
