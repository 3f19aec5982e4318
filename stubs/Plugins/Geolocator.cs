// Stand-in for the NuGet package Xam.Plugin.Geolocator, the phone's GPS.
// The position is the setting BARTER_POSITION ("latitude,longitude"); unset, location services are off.
using System;
using System.Globalization;
using System.Threading.Tasks;
using Plugin.Geolocator.Abstractions;

namespace Plugin.Geolocator.Abstractions
{
    public class Position
    {
        public double Latitude { get; set; }
        public double Longitude { get; set; }
    }
}

namespace Plugin.Geolocator
{
    public static class CrossGeolocator
    {
        public static bool IsSupported => true;

        public static Geolocator Current { get; } = new Geolocator();
    }

    public class Geolocator
    {
        static string Setting => Environment.GetEnvironmentVariable("BARTER_POSITION");

        public bool IsGeolocationAvailable => true;

        public bool IsGeolocationEnabled => !string.IsNullOrWhiteSpace(Setting);

        public double DesiredAccuracy { get; set; }

        public Task<Position> GetPositionAsync()
        {
            // BARTER_POSITION is read on each call instead of the GPS, and an unset or malformed
            // setting throws here.
            var parts = Setting.Split(',');
            return Task.FromResult(new Position
            {
                Latitude = double.Parse(parts[0], CultureInfo.InvariantCulture),
                Longitude = double.Parse(parts[1], CultureInfo.InvariantCulture)
            });
        }
    }
}
