using System;

namespace iMobCore.Models
{
    public enum ImageFormat
    {
        JPEG,
        PNG,
        OTHER
    }

    public class ImageInfo
    {
        public string FilePathSource { get; set; }
        /// <summary>
        /// The platform's EXIF object of the original file (Android: ExifInterface).
        /// </summary>
        public object Exif { get; set; }
        public DateTime DateTaken { get; set; }
        public byte[] Data { get; set; }
    }
}
