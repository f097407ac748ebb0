/*
 * Serializable latitude and longitude pair; the parameterless constructor leaves both at 0, and
 * both stay settable.
 */
using System;

namespace PrivaVia.F2.SelfService.Common.DataTypes
{
    [Serializable]
    public class GeoPosition
    {
        public GeoPosition()
        {
        }

        public GeoPosition(double latitude, double longitude)
        {
            Latitude = latitude;
            Longitude = longitude;
        }

        public double Latitude { get; set; }
        public double Longitude { get; set; }
    }
}
