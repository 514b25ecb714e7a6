/*
 * Holds EXIF fields of an image. Latitude and longitude are nullable, so a missing GPS position
 * can be told apart from a position at zero.
 */
using System;

namespace iMobCore.Exif
{
    public class ExifInfo
    {
        public int Orientation { get; set; }
        public DateTime DateTime { get; set; }
        public double? GpsLatitude { get; set; }
        public double? GpsLongitude { get; set; }
        public ExifGpsLatitudeRef GpsLatitudeRef { get; set; }
        public ExifGpsLongitudeRef GpsLongitudeRef { get; set; }
        public string Make { get; set; }
    }

    public enum ExifGpsLatitudeRef
    {
        /// <summary>
        /// Unknown is the enum's zero value, so a new ExifInfo has Unknown references until they
        /// are set.
        /// </summary>
        Unknown,
        North,
        South
    }

    public enum ExifGpsLongitudeRef
    {
        Unknown,
        East,
        West
    }
}
