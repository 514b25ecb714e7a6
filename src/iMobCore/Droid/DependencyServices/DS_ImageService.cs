/*
 * Android image service. It detects JPEG or PNG from the leading bytes and decodes a subsampled
 * bitmap. It then rotates the bitmap by the EXIF orientation, scales it to fit a maximum size, and
 * re-encodes it as JPEG or PNG. The path-based resize flows read the file, take an in-memory EXIF
 * snapshot, resize the bytes and overwrite the file. They then copy a fixed tag list back with
 * SetExif and reread the file, so the returned bytes include the restored tags. Other members read
 * EXIF into ExifInfo, write GPS and make tags, and drop a .nomedia marker into a folder.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Android.Graphics;
using Android.Media;
using iMobCore.DependencyServices;
using iMobCore.Exif;
using iMobCore.Models;

namespace iMobCore.Droid.DependencyServices
{
    /// <summary>
    /// Holds no instance state. The two signature arrays and the EXIF tag list are static and
    /// read-only in use.
    /// </summary>
    public class DS_ImageService : IDS_ImageService
    {
        /// <summary>
        /// Returns a power of two for BitmapFactory subsampling; 1 when the image already fits.
        /// Example: 4000x3000 with a 1024x1024 request gives 2, since the halves 2000x1500 still
        /// reach the request at 1 but 1000x750 no longer do at 2.
        /// </summary>
        private int calculateInSampleSize(BitmapFactory.Options options, int reqWidth, int reqHeight)
        {
            // Raw height and width of image
            var rawHeight = options.OutHeight;
            var rawWidth = options.OutWidth;
            var inSampleSize = 1;

            // An image within both limits keeps 1 and decodes at full size.
            if (rawHeight > reqHeight || rawWidth > reqWidth)
            {
                var halfHeight = rawHeight / 2;
                var halfWidth = rawWidth / 2;

                // Calculate the largest inSampleSize value that is a power of 2 and keeps both
                // height and width larger than the requested height and width.
                while ((halfHeight / inSampleSize) >= reqHeight && (halfWidth / inSampleSize) >= reqWidth)
                {
                    // Doubling stops once either halved dimension, divided by the current size,
                    // falls below the request. As a result, the decoded bitmap is never smaller
                    // than the request in either dimension.
                    inSampleSize *= 2;
                }
            }

            return inSampleSize;
        }

        /// <summary>
        /// Uses two passes over the same options. With InJustDecodeBounds set, the first pass only
        /// fills OutWidth and OutHeight and returns no bitmap. The second pass decodes pixels with
        /// the derived sample size, which is why InJustDecodeBounds must be reset between them.
        /// </summary>
        public Bitmap DecodeByteArray(byte[] data, int offset, int length, int reqWidth, int reqHeight)
        {
            // First decode with inJustDecodeBounds=true to check dimensions
            using (var options = new BitmapFactory.Options {InJustDecodeBounds = true})
            {
                BitmapFactory.DecodeByteArray(data, offset, length, options);

                // Calculate inSampleSize
                options.InSampleSize = calculateInSampleSize(options, reqWidth, reqHeight);

                // Decode bitmap with inSampleSize set
                options.InJustDecodeBounds = false;

                return BitmapFactory.DecodeByteArray(data, offset, length, options);
            }
        }

        /// <summary>
        /// Resize l'image pour qu'elle rentre dans la taille maximale fixé.
        /// </summary>
        /// <param name="data">tableau de bytes de l'image</param>
        /// <param name="maxWidth">la largeur maximum</param>
        /// <param name="maxHeight">la hauteur maximum</param>
        /// <param name="inputFormat">format de l'image source</param>
        /// <param name="outputFormat">format de l'image de sortie</param>
        public async Task<byte[]> ResizeImage(byte[] data, float maxWidth, float maxHeight, ImageFormat inputFormat, ImageFormat outputFormat)
        {
            byte[] resizedData;
            try
            {
                using (var image = DecodeByteArray(data, 0, data.Length, (int)maxWidth, (int)maxHeight))
                {
                    // These are the dimensions of the already subsampled bitmap, so the ratio
                    // below is relative to it and not to the file.
                    int originalHeight = (int)image.GetBitmapInfo().Height;
                    int originalWidth = (int)image.GetBitmapInfo().Width;

                    // Etape 1 - Calcul du ratio de resizing
                    float ratio = Math.Min(maxWidth / originalWidth, maxHeight / originalHeight);
                    ExifInfo info;
                    using (var memstream = new System.IO.MemoryStream(data))
                    {
                        info = ExifReader.ReadJpeg(memstream);
                    }
                    // Etape 2 - Resize in place - utilise par BitmapFactory
                    using (var matrix = new Matrix())
                    {
                        int angle = 0;
                        // When no EXIF info is read, the angle stays 0 and no rotation is applied.
                        if (info !=null)
                        {
                            // Values 3, 6 and 8 map to 180, 90 and 270 degrees. Every other value
                            // leaves the angle at 0.
                            switch (info.Orientation)
                            {
                                case 9:
                                    angle = 0;
                                    break;
                                case 1:
                                    angle = 0;
                                    break;
                                case 3:
                                    angle = 180;
                                    break;
                                case 8:
                                    angle = 270;
                                    break;
                                case 6:
                                    angle = 90;
                                    break;
                                default:
                                    break;
                            }
                        }
                        // Returns the untouched input when the image would shrink by less than 10%
                        // or grow, the format is unchanged and no rotation is needed. For example,
                        // a ratio of 0.95 from JPEG to JPEG skips re-encoding. The bitmap is
                        // recycled here because this return skips the Recycle call at the end.
                        if (ratio > 0.9 && inputFormat == outputFormat && angle == 0)
                        {
                            image.Recycle();
                            return data;
                        }
                        // Sets rotation first and scaling after, and CreateBitmap applies both to
                        // the whole source. At 90 or 270 degrees, the output's width and height
                        // are swapped.
                        matrix.SetRotate(angle);
                        matrix.PostScale(ratio, ratio);
                        // Resize bitmapScaled
                        using (var bitmapScaled = Bitmap.CreateBitmap(image, 0, 0, originalWidth, originalHeight, matrix, true))
                        {
                            // JPEG is written at quality 95. PNG is lossless, so its quality value
                            // is ignored. Any other format throws, and the catch below rethrows it
                            // with the call's inputs attached.
                            switch (outputFormat)
                            {
                                case ImageFormat.JPEG:
                                    using (var outStream = new System.IO.MemoryStream())
                                    {
                                        await bitmapScaled.CompressAsync(Bitmap.CompressFormat.Jpeg, 95, outStream);
                                        resizedData = outStream.ToArray();
                                    }
                                    break;
                                case ImageFormat.PNG:
                                    using (var outStream = new System.IO.MemoryStream())
                                    {
                                        await bitmapScaled.CompressAsync(Bitmap.CompressFormat.Png, 100, outStream);
                                        resizedData = outStream.ToArray();
                                    }
                                    break;
                                default:
                                    throw new NotImplementedException("Format de fichier inconnu : " + outputFormat.ToString());
                            }

                            // Nettoyage ressources
                            bitmapScaled.Recycle();
                        }
                    }

                    // Nettoyage ressources
                    image.Recycle();
                }

                return resizedData;
            }
            catch (Exception ex)
            {
                // Attaches the image bytes, limits and formats to the exception's Data before
                // rethrowing, so whoever logs it can see which input failed.
                ex.Data.Add("image bytes", data);
                ex.Data.Add("maxWidth", maxWidth);
                ex.Data.Add("maxHeight", maxHeight);
                ex.Data.Add("inputFormat", inputFormat.ToString());
                ex.Data.Add("outputFormat", outputFormat.ToString());
                throw ex;
            }
        }
        /// <summary>
        /// Reads the file, resizes it within maxWidth and maxHeight, optionally overwrites it and
        /// restores EXIF tags.
        /// </summary>
        public async Task<ImageInfo> ResizeImage(string imagePath, float maxWidth, float maxHeight, ImageFormat outputFormat, bool overrideFile = true, bool keepExif = true)
        {
            ImageInfo result = new ImageInfo();
            result.FilePathSource = imagePath;
            var originImageBytes = await FileIO.ReadAllBytesAsync(imagePath);
            var inputFormat = GetImageFormat(originImageBytes);
            object meta = null;
            DateTime takenDate = DateTime.MinValue;
            // EXIF is carried over only from JPEG to JPEG. In other cases meta stays null, nothing
            // is restored, and DateTaken stays DateTime.MinValue.
            if (inputFormat == ImageFormat.JPEG && outputFormat == ImageFormat.JPEG)
            {
                // Formattage de l'Exif en préparation du redimensionnement
                meta = await GetExif(imagePath);
                if (meta is ExifInterface exifInterface)
                {
                    // Orientation is reset to 1 because ResizeImage has already rotated the
                    // pixels, and the old value would make viewers rotate them again.
                    exifInterface.SetAttribute(ExifInterface.TagOrientation, "1");
                    // The original width and length no longer match the resized pixels.
                    exifInterface.SetAttribute(ExifInterface.TagImageWidth, null);
                    exifInterface.SetAttribute(ExifInterface.TagImageLength, null);
                    var dates = exifInterface.GetAttribute(ExifInterface.TagDatetime);
                    if (!String.IsNullOrEmpty(dates))
                    {
                        // The return value is not checked, so takenDate is whatever ToDateTime
                        // writes to its out parameter.
                        ExifReader.ToDateTime(dates, out takenDate);
                    }
                }
                result.Exif = meta;
            }

            // Redimensionnement du fichier 
            byte[] finalImageBytes = await ResizeImage(originImageBytes, maxWidth, maxHeight, inputFormat, outputFormat);

            // Without overrideFile, the file stays as it was. Data then holds the resized bytes
            // without restored EXIF, even when keepExif is true.
            if (overrideFile)
            {
                //Ecrase le fichier avec sa nouvelle version
                await FileIO.WriteAllBytesAsync(imagePath, finalImageBytes);

                // Remet les tags Exif "Origine" dans le nouveau fichier
                if (meta != null)
                {
                    if (keepExif)
                    {
                        SetExif(imagePath, meta);
                    }
                }

                // recalcul la bonne taille du fichier en écriture (éventuellement avec les Exifs QUE Xamarin sait reconnaitre malheureusement...)
                finalImageBytes = await FileIO.ReadAllBytesAsync(imagePath);
            }
            result.DateTaken = takenDate;
            result.Data = finalImageBytes;

            return result;
        }

        private static byte[] JPEG_SIGNATURE = new byte[] { 0xFF, 0xD8, 0xFF };
        private static byte[] PNG_SIGNATURE = new byte[] { 0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A, 0x1A, 0x0A };

        /// <summary>
        /// Checks the JPEG signature first, then the PNG one. Input shorter than the JPEG signature
        /// returns OTHER without the PNG check. Input that is not JPEG and is shorter than the PNG
        /// signature also returns OTHER.
        /// </summary>
        public ImageFormat GetImageFormat(byte[] signatureCheckBytes)
        {
            //JPEG
            if (signatureCheckBytes.Length < JPEG_SIGNATURE.Length)
                return ImageFormat.OTHER;

            var isJpeg = true;
            for (var i = 0; i < JPEG_SIGNATURE.Length; i++)
            {
                if (signatureCheckBytes[i] != JPEG_SIGNATURE[i])
                    isJpeg = false;
            }

            if (isJpeg)
            {
                return ImageFormat.JPEG;
            }

            //PNG
            if (signatureCheckBytes.Length < PNG_SIGNATURE.Length)
                return ImageFormat.OTHER;

            var isPNG = true;
            for (var i = 0; i < PNG_SIGNATURE.Length; i++)
            {
                if (signatureCheckBytes[i] != PNG_SIGNATURE[i])
                    isPNG = false;
            }

            if (isPNG)
            {
                return ImageFormat.PNG;
            }

            return ImageFormat.OTHER;
        }

        /// <summary>
        /// Same flow as the path-based ResizeImage with overwrite and EXIF always kept.
        /// </summary>
        public async Task<byte[]> ResizeImageAndOverride(string imagePath, float maxWidth, float maxHeight, ImageFormat outputFormat)
        {

            var originImageBytes = await FileIO.ReadAllBytesAsync(imagePath);

            var inputFormat = GetImageFormat(originImageBytes);
            object meta = null;
            // Unlike the path-based overload, this one reads no EXIF date and builds no ImageInfo,
            // and only the final file bytes are returned.
            if (inputFormat == ImageFormat.JPEG && outputFormat == ImageFormat.JPEG)
            {
                // Formattage de l'Exif en préparation du redimensionnement
                meta = await GetExif(imagePath);
                if (meta is ExifInterface exifInterface)
                {
                    exifInterface.SetAttribute(ExifInterface.TagOrientation, "1");
                    exifInterface.SetAttribute(ExifInterface.TagImageWidth, null);
                    exifInterface.SetAttribute(ExifInterface.TagImageLength, null);
                }
            }

            // Redimensionnement du fichier 
            byte[] finalImageBytes = await ResizeImage(originImageBytes, maxWidth, maxHeight, inputFormat, outputFormat);

            //Ecrase le fichier avec sa nouvelle version
            await FileIO.WriteAllBytesAsync(imagePath, finalImageBytes);

            // Remet les tags Exif "Origine" dans le nouveau fichier
            if (meta != null)
            {
                SetExif(imagePath, meta);
            }

            // recalcul la bonne taille du fichier en écriture (éventuellement avec les Exifs QUE Xamarin sait reconnaitre malheureusement...)
            return await FileIO.ReadAllBytesAsync(imagePath);
        }

        /// <summary>
        /// Creates the folder if needed and then an empty .nomedia file inside it. The Android
        /// media scanner skips folders that contain that file. Both steps check for existence
        /// first, so repeat calls leave the existing folder and file as they are.
        /// </summary>
        public void HidePicturesInGalery(string f_directory)
        {
            if (!System.IO.Directory.Exists(f_directory))
            {
                System.IO.Directory.CreateDirectory(f_directory);
            }
            var file_nomedia = System.IO.Path.Combine(f_directory, ".nomedia");
            if (!System.IO.File.Exists(file_nomedia))
            {
                // Dispose closes the handle that File.Create opens, leaving an empty file.
                System.IO.File.Create(file_nomedia).Dispose();
            }
        }

        /// <summary>
        /// Runs on a thread-pool thread. It writes absolute degree/minute/second values and carries
        /// the sign in the reference tags. Math.Sign(0) is 0, so a coordinate of exactly 0 is
        /// tagged S or W.
        /// </summary>
        public Task SaveExifTagGPS(string filename, double latitude, double longitude)
        {
            return Task.Run(() =>
            {
                var exif = new ExifInterface(filename);
                exif.SetAttribute(ExifInterface.TagGpsLatitude, ConvertDecimalToDegreesMinutesSeconds(latitude));
                exif.SetAttribute(ExifInterface.TagGpsLongitude, ConvertDecimalToDegreesMinutesSeconds(longitude));
                exif.SetAttribute(ExifInterface.TagGpsLatitudeRef, Math.Sign(latitude) == 1 ? "N" : "S");
                exif.SetAttribute(ExifInterface.TagGpsLongitudeRef, Math.Sign(longitude) == 1 ? "E" : "W");
                exif.SaveAttributes();
            });
        }

        private string ConvertDecimalToDegreesMinutesSeconds(double degreesDec)
        {

            // Obtention des positions degrés minutes secondes, sous la forme hh:mm:ss
            double lDec = Math.Abs(degreesDec);
            // Location.Convert with Format.Seconds yields degrees:minutes:seconds, with fractional
            // seconds.
            string value = Android.Locations.Location.Convert(lDec, Android.Locations.Format.Seconds);
            string[] values = value.Split(':');
            var secondsParts = values[2].Split(new string[] { "\\." }, StringSplitOptions.None);
            var sec = values[2];
            if (secondsParts.Length > 0)
                sec = secondsParts[0];
            // Fractional seconds are cut at the first '.' or ','. Each part is written as an EXIF
            // rational over 1, so 48.8584 becomes 48/1,51/1,30/1, since 0.8584 × 60 = 51.504
            // minutes and 0.504 × 60 = 30.24 seconds.
            sec = sec.Split('.')[0];

            sec = sec.Split(',')[0];
            value = values[0] + "/1," + values[1] + "/1," + sec + "/1";

            return value;

        }

        /// <summary>
        /// Obtenir de la class ExifInterface (android)
        /// </summary>
        /// <param name="path">file path</param>
        /// <returns>Android.Media.ExifInterface</returns>
        public Task<object> GetExif(string path)
        {
            // Constructing ExifInterface reads the file, so it runs off the calling thread. The
            // result is typed object, which is why callers test it with an ExifInterface type
            // pattern.
            return Task.Run<object>(() =>
            {
                return new ExifInterface(path);
            });
        }

        /// <summary>
        /// Returns null when GetExif does not produce an ExifInterface. Orientation defaults to 1
        /// when the tag is absent, and DateTime is set only when the date parses.
        /// </summary>
        public Task<ExifInfo> GetInfo(string path)
        {
            return Task.Run<ExifInfo>(async () =>
            {
                ExifInfo info = null;

                var meta = await GetExif(path);
                if (meta is ExifInterface exifData)
                {
                    info = new ExifInfo();

                    info.Orientation = exifData.GetAttributeInt(ExifInterface.TagOrientation, 1);

                    var dateTaken = exifData.GetAttribute(ExifInterface.TagDatetime);

                    if (!string.IsNullOrEmpty(dateTaken) && ExifReader.ToDateTime(dateTaken, out DateTime datetime))
                        info.DateTime = datetime;

                    // ConvertCoordinate returns null for a missing tag. Multiplying null by -1
                    // below keeps it null.
                    info.GpsLatitude = ConvertCoordinate(exifData.GetAttribute(ExifInterface.TagGpsLatitude));
                    info.GpsLongitude = ConvertCoordinate(exifData.GetAttribute(ExifInterface.TagGpsLongitude));

                    var gpsLatRef = exifData.GetAttribute(ExifInterface.TagGpsLatitudeRef);
                    var gpsLonRef = exifData.GetAttribute(ExifInterface.TagGpsLongitudeRef);

                    switch (gpsLatRef)
                    {
                        case "N":
                            info.GpsLatitudeRef = ExifGpsLatitudeRef.North;
                            break;
                        case "S":
                            info.GpsLatitudeRef = ExifGpsLatitudeRef.South;
                            // The EXIF value is unsigned, so south and west are negated. For
                            // example, 48/1,51/1,30/1 with reference S gives about -48.8583.
                            info.GpsLatitude = -1 * info.GpsLatitude;
                            break;
                        default:
                            info.GpsLatitudeRef = ExifGpsLatitudeRef.Unknown;
                            break;
                    }

                    switch (gpsLonRef)
                    {
                        case "E":
                            info.GpsLongitudeRef = ExifGpsLongitudeRef.East;
                            break;
                        case "W":
                            info.GpsLongitudeRef = ExifGpsLongitudeRef.West;
                            info.GpsLongitude = -1 * info.GpsLongitude;
                            break;
                        default:
                            info.GpsLongitudeRef = ExifGpsLongitudeRef.Unknown;
                            break;
                    }

                    info.Make = exifData.GetAttribute(ExifInterface.TagMake);
                }
                return info;

            });
        }

        /// <summary>
        /// Parses comma-separated EXIF rationals. Items that are not a single numerator/denominator
        /// pair, or whose parts fail to parse, are skipped. A missing tag gives null.
        /// </summary>
        private double? ConvertCoordinate(string gpsCoordinate)
        {
            if (gpsCoordinate is string)
            {
                var items = gpsCoordinate.Split(',');

                var values = new List<double>();

                foreach (String strItem in items)
                {
                    var fraction = strItem.Split('/');

                    if (fraction.Count() == 2)
                    {
                        double numeratorDouble = 0;
                        double denominatorDouble = 0;

                        if (double.TryParse(fraction.ElementAt(0), out numeratorDouble) &&
                        double.TryParse(fraction.ElementAt(1), out denominatorDouble))
                        {
                            var value = numeratorDouble / denominatorDouble;
                            values.Add(value);
                        }
                    }
                }

                return ConvertDegreeAngleToDouble(values.ToArray());
            }

            return null;
        }

        /// <summary>
        /// Missing parts count as 0, so an empty array gives 0 rather than null. For example, [48,
        /// 51, 30] gives 48 + 0.85 + 0.00833 = 48.8583.
        /// </summary>
        private double? ConvertDegreeAngleToDouble(double[] degreesMinSec)
        {
            if (degreesMinSec is double[])
            {
                var degrees = degreesMinSec.Length > 0 ? degreesMinSec[0] : 0;
                var min = degreesMinSec.Length > 1 ? degreesMinSec[1] : 0;
                var sec = degreesMinSec.Length > 2 ? degreesMinSec[2] : 0;

                return degrees + (min / 60) + (sec / 3600);
            }

            return null;
        }

        /// <summary>
        /// Opens the file's own EXIF, copies each listed tag that has a value in the snapshot, and
        /// saves. Tags that are cleared or absent in the snapshot, such as width and length after a
        /// resize, keep the file's values. Nothing happens when exifData is not an ExifInterface.
        /// </summary>
        public void SetExif(string path, object exifData)
        {
            if (exifData is ExifInterface exif)
            {
                var fileExif = new ExifInterface(path);
                foreach (var tagToSet in EXIFAttributeTagList)
                {
                    var val = exif.GetAttribute(tagToSet);
                    if (val != null)
                    {
                        fileExif.SetAttribute(tagToSet, val);
                    }
                }
                fileExif.SaveAttributes();
            }
        }

        /// <summary>
        /// Unlike SaveExifTagGPS, this runs synchronously, and SaveAttributes rewrites the file on
        /// the calling thread.
        /// </summary>
        public void SaveExifTagMake(string filename, string makeValue)
        {
            var exif = new ExifInterface(filename);
            exif.SetAttribute(ExifInterface.TagMake, makeValue);
            exif.SaveAttributes();
        }

        /// <summary>
        /// Tags restored after a resize; the resize flows clear image width and length first, as
        /// the original values would not match the resized pixels.
        /// </summary>
        private static List<string> EXIFAttributeTagList = new List<string>
        {
                  ExifInterface.TagFNumber
                , ExifInterface.TagDatetime
                , ExifInterface.TagDatetimeDigitized
                , ExifInterface.TagExposureTime
                , ExifInterface.TagFlash
                , ExifInterface.TagFocalLength
                , ExifInterface.TagGpsAltitude
                , ExifInterface.TagGpsAltitudeRef
                , ExifInterface.TagGpsDatestamp
                , ExifInterface.TagGpsLatitude
                , ExifInterface.TagGpsLatitudeRef
                , ExifInterface.TagGpsLongitude
                , ExifInterface.TagGpsLongitudeRef
                , ExifInterface.TagGpsProcessingMethod
                , ExifInterface.TagGpsTimestamp
                , ExifInterface.TagImageLength
                , ExifInterface.TagImageWidth
                , "ISOSpeedRatings"
                , ExifInterface.TagMake
                , ExifInterface.TagModel
                , ExifInterface.TagOrientation
                , ExifInterface.TagSubsecTime
                , "SubSecTimeDigitized"
                , "SubSecTimeOriginal"
                , ExifInterface.TagWhiteBalance
            };

    }
}
