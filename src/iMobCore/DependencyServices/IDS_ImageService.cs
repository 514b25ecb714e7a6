/*
 * Declares the platform calls that shared code uses for images. These cover resizing bytes or
 * files to a chosen format, telling a format from signature bytes, hiding a directory's pictures
 * from the gallery, and reading or writing EXIF tags.
 */
using System.Threading.Tasks;
using iMobCore.Exif;
using iMobCore.Models;

namespace iMobCore.DependencyServices
{
    public interface IDS_ImageService
    {
        Task<byte[]> ResizeImage(byte[] data, float maxWidth, float maxHeight, ImageFormat inputFormat, ImageFormat outputFormat);
        Task<ImageInfo> ResizeImage(string imagePath, float maxWidth, float maxHeight, ImageFormat outputFormat, bool overrideFile = true, bool keepExif = true);
        Task<byte[]> ResizeImageAndOverride(string imagePath, float maxWidth, float maxHeight, ImageFormat outputFormat);
        ImageFormat GetImageFormat(byte[] signatureCheckBytes);
        void HidePicturesInGalery(string f_directory);
        Task SaveExifTagGPS(string filename, double latitude, double longitude);
        void SaveExifTagMake(string filename, string makeValue);
        /// <summary>
        /// GetExif and SetExif pass EXIF as a plain object, so shared code can carry it between the
        /// two calls without knowing its platform type.
        /// </summary>
        Task<object> GetExif(string path);
        Task<ExifInfo> GetInfo(string path);
        void SetExif(string path, object exifData);
    }
}
