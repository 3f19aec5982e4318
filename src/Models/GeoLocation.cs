/*
 * Reads the device's current position through the Geolocator plugin. It returns null without
 * making a request when the plugin is unsupported, no location source is available, or location is
 * turned off.
 */
using System;
using System.Threading.Tasks;
using Plugin.Geolocator;
using Plugin.Geolocator.Abstractions;

namespace Barter.Models
{
    public static class GeoLocation
    {
        public static async Task<Position> GetGeoLocation()
        {
            Position position = null;

            if (IsGeoLocationAvailable())
            {
                if (CrossGeolocator.Current.IsGeolocationEnabled)
                {
                    // Set on the shared plugin instance before the request, so the setting also
                    // stays in place for later callers.
                    CrossGeolocator.Current.DesiredAccuracy = 25;

                    position = await CrossGeolocator.Current.GetPositionAsync();
                }
            }

            return position;
        }

        private static bool IsGeoLocationAvailable()
        {
            // IsSupported is checked before Current is touched.
            if (!CrossGeolocator.IsSupported)
                return false;

            return CrossGeolocator.Current.IsGeolocationAvailable;
        }
    }
}
