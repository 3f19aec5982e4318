/*
 * Turns a search distance around a point into a latitude/longitude rectangle. The distance is
 * converted into degree offsets, and the longitude span widens away from the equator.
 */
using System;

namespace Barter.Models
{
    public class GeoBoundingBox
    {
        private double? minLatitude, maxLatitude, minLongitude, maxLongitude;
        /// <summary>
        /// Distance units per degree of latitude; the distance passed in must use the same unit.
        /// </summary>
        int ONE_DEGREE_LATITUDE = 111;

        public GeoBoundingBox(double distance, double latitude, double longitude)
        {
            // For example, distance 50 at latitude 10 gives 50/111 ≈ 0.45, so the box runs from
            // about 9.55 to 10.45.
            minLatitude = latitude - distance / ONE_DEGREE_LATITUDE;
            maxLatitude = latitude + distance / ONE_DEGREE_LATITUDE;

            // The longitude offset divides by cos(latitude). At latitude 60 the cosine is 0.5, so
            // distance 50 gives about ±0.90. Near ±90 the cosine approaches zero and the span
            // grows very large.
            minLongitude = longitude - distance / (Math.Cos(latitude * Math.PI / 180) * ONE_DEGREE_LATITUDE);
            maxLongitude = longitude + distance / (Math.Cos(latitude * Math.PI / 180) * ONE_DEGREE_LATITUDE);
        }

        public double? MinLatitude => minLatitude;
        public double? MaxLatitude => maxLatitude;
        public double? MinLongitude => minLongitude;
        public double? MaxLongitude => maxLongitude;
    }
}
