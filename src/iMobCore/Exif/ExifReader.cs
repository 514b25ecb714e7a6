using System;
using System.Globalization;
using System.IO;
using System.Linq;
using MetadataExtractor;
using MetadataExtractor.Formats.Exif;
using MetadataExtractor.Formats.Jpeg;

namespace iMobCore.Exif
{
    public static class ExifReader
    {
        /// <summary>
        /// Reads the EXIF orientation of JPEG data; null when the data is no JPEG or has no EXIF.
        /// </summary>
        public static ExifInfo ReadJpeg(Stream stream)
        {
            try
            {
                var ifd0 = JpegMetadataReader.ReadMetadata(stream).OfType<ExifIfd0Directory>().FirstOrDefault();
                if (ifd0 == null)
                    return null;
                return new ExifInfo { Orientation = ifd0.TryGetInt32(ExifDirectoryBase.TagOrientation, out int orientation) ? orientation : 1 };
            }
            catch (ImageProcessingException)
            {
                return null;
            }
        }

        /// <summary>
        /// Parses an EXIF date ("yyyy:MM:dd HH:mm:ss").
        /// </summary>
        public static bool ToDateTime(string value, out DateTime dateTime)
        {
            return DateTime.TryParseExact(value, "yyyy:MM:dd HH:mm:ss", CultureInfo.InvariantCulture, DateTimeStyles.None, out dateTime);
        }
    }
}
