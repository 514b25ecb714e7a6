/*
 * Tests the Android image service on real files in a temporary folder, decoding through the
 * SkiaSharp graphics classes. Each test draws a picture in memory and encodes it. It may write the
 * picture to a file with chosen EXIF tags, then resize, convert or inspect it through the service.
 * The results are decoded again to check their size, the colour at a corner and their tags. The
 * picture has a red left half and a blue right half, so the colour at the top-left corner shows
 * how it was turned.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using Android.Media;
using iMobCore.Droid.DependencyServices;
using iMobCore.Exif;
using iMobCore.Models;
using SkiaSharp;
using Xunit;

namespace iMobServiceEasy.Tests
{
    /// <summary>
    /// xUnit makes a new instance for each test and calls Dispose after it, so each test has its
    /// own folder.
    /// </summary>
    public class ImageServiceTests : IDisposable
    {
        readonly DS_ImageService service = new DS_ImageService();
        /// <summary>
        /// CreateTempSubdirectory makes a new folder with a unique name under the system temp path.
        /// </summary>
        readonly string folder = Directory.CreateTempSubdirectory().FullName;

        /// <summary>
        /// Deletes recursively, so the saved pictures go with the folder.
        /// </summary>
        public void Dispose() => Directory.Delete(folder, true);

        /// <summary>
        /// Left half red, right half blue.
        /// </summary>
        static byte[] Picture(int width, int height, SKEncodedImageFormat format = SKEncodedImageFormat.Jpeg)
        {
            // Pixel (3,3) lies in the red half of the unturned picture, which lets the rotation
            // test tell the turns apart by that one pixel.
            using (var bitmap = new SKBitmap(width, height))
            {
                using (var canvas = new SKCanvas(bitmap))
                {
                    canvas.Clear(SKColors.Red);
                    canvas.DrawRect(width / 2, 0, width, height, new SKPaint { Color = SKColors.Blue });
                }
                return bitmap.Encode(format, 95).ToArray();
            }
        }

        string Save(byte[] data, params (string Tag, string Value)[] tags)
        {
            // The name always ends in .jpg, even for PNG bytes. A GUID keeps files made in the
            // same test apart.
            var path = Path.Combine(folder, Guid.NewGuid() + ".jpg");
            File.WriteAllBytes(path, data);
            // The tags are written into the file itself by SaveAttributes, so the returned path
            // holds the tagged bytes.
            var exif = new ExifInterface(path);
            foreach (var (tag, value) in tags)
                exif.SetAttribute(tag, value);
            exif.SaveAttributes();
            return path;
        }

        static (int, int) Size(byte[] data)
        {
            // Decodes the whole picture only to read its width and height.
            using (var bitmap = SKBitmap.Decode(data))
                return (bitmap.Width, bitmap.Height);
        }

        /// <summary>
        /// Orientation 6 turns the 200x100 picture a quarter clockwise to 100x200, which fits
        /// 100x100 as 50x100 and brings the red bottom-left corner to the top left. Orientation 8
        /// turns it the other way and brings blue there. Orientation 3 turns it half round, so it
        /// stays 100x50 with blue at the top left.
        /// </summary>
        [Theory]
        [InlineData(6, 50, 100, true)]
        [InlineData(8, 50, 100, false)]
        [InlineData(3, 100, 50, false)]
        public async Task ResizeImage_turns_the_picture_upright_by_its_exif_orientation(int orientation, int width, int height, bool redAtTopLeft)
        {
            var data = File.ReadAllBytes(Save(Picture(200, 100), (ExifInterface.TagOrientation, orientation.ToString())));

            var resized = await service.ResizeImage(data, 100, 100, ImageFormat.JPEG, ImageFormat.JPEG);

            Assert.Equal((width, height), Size(resized));
            using (var bitmap = SKBitmap.Decode(resized))
                Assert.Equal(redAtTopLeft, bitmap.GetPixel(3, 3).Red > 128);
        }

        [Theory]
        [InlineData(SKEncodedImageFormat.Png, ImageFormat.PNG, ImageFormat.JPEG)]
        [InlineData(SKEncodedImageFormat.Jpeg, ImageFormat.JPEG, ImageFormat.PNG)]
        public async Task ResizeImage_converts_the_format(SKEncodedImageFormat encoding, ImageFormat input, ImageFormat output)
        {
            // 200x100 fits the 100x100 bounds as 100x50. The check on GetImageFormat proves the
            // bytes were re-encoded, not just renamed.
            var resized = await service.ResizeImage(Picture(200, 100, encoding), 100, 100, input, output);

            Assert.Equal(output, service.GetImageFormat(resized));
            Assert.Equal((100, 50), Size(resized));
        }

        [Fact]
        public async Task ResizeImage_gives_the_same_bytes_back_when_nothing_is_to_change()
        {
            var data = Picture(80, 50);

            // 80x50 already fits and the format stays the same. Assert.Same demands the very same
            // array instance, not just equal bytes.
            Assert.Same(data, await service.ResizeImage(data, 100, 100, ImageFormat.JPEG, ImageFormat.JPEG));
        }

        [Fact]
        public void DecodeByteArray_subsamples_a_picture_over_twice_the_bounds()
        {
            // Both sides are over twice the 100x100 bounds. The expected 250x150 is a decode at
            // half of each side, which is not scaled further down to the bounds.
            var data = Picture(500, 300);

            using (var bitmap = service.DecodeByteArray(data, 0, data.Length, 100, 100))
                Assert.Equal((250, 150), (bitmap.Width, bitmap.Height));
        }

        [Fact]
        public async Task ResizeImage_of_data_that_is_no_picture_throws_with_the_inputs()
        {
            var data = new byte[] { 1, 2, 3 };

            // Three bytes are no picture.
            var error = await Assert.ThrowsAnyAsync<Exception>(() => service.ResizeImage(data, 100, 50, ImageFormat.JPEG, ImageFormat.PNG));

            Assert.Same(data, error.Data["image bytes"]);
            // The bounds are expected as boxed floats, so 100f is needed: a boxed int 100 would
            // not equal them.
            Assert.Equal(100f, error.Data["maxWidth"]);
            Assert.Equal(50f, error.Data["maxHeight"]);
            Assert.Equal("JPEG", error.Data["inputFormat"]);
            Assert.Equal("PNG", error.Data["outputFormat"]);
        }

        [Fact]
        public async Task ResizeImage_of_a_file_overwrites_it_within_the_bounds_and_carries_the_exif_over()
        {
            // Orientation 6 turns the 300x200 picture to 200x300. Fitting 100x100 gives 66.7x100,
            // which is expected as 67x100.
            var tags = new[] { (ExifInterface.TagOrientation, "6"), (ExifInterface.TagMake, "Maker"), (ExifInterface.TagDatetime, "2024:05:17 10:20:30"),
                (ExifInterface.TagGpsLatitude, "48/1,51/1,30/1"), (ExifInterface.TagGpsLatitudeRef, "N") };
            var path = Save(Picture(300, 200), tags);
            var kept = Save(Picture(300, 200), tags);
            var original = File.ReadAllBytes(kept);

            var info = await service.ResizeImage(path, 100, 100, ImageFormat.JPEG);
            // With false, the service gives the resized data but leaves the file as it was, which
            // the check on original bytes confirms.
            var notOverwritten = await service.ResizeImage(kept, 100, 100, ImageFormat.JPEG, false);

            Assert.Equal(path, info.FilePathSource);
            Assert.IsType<ExifInterface>(info.Exif);
            // DateTaken is read from the DateTime tag in its "yyyy:MM:dd HH:mm:ss" form.
            Assert.Equal(new DateTime(2024, 5, 17, 10, 20, 30), info.DateTaken);
            Assert.Equal(File.ReadAllBytes(path), info.Data);
            Assert.Equal((67, 100), Size(info.Data));
            var exif = new ExifInterface(path);
            // The pixels have been turned upright, so the orientation tag is expected to be reset
            // to 1 while the other tags stay.
            Assert.Equal("1", exif.GetAttribute(ExifInterface.TagOrientation));
            Assert.Equal("Maker", exif.GetAttribute(ExifInterface.TagMake));
            Assert.Equal("2024:05:17 10:20:30", exif.GetAttribute(ExifInterface.TagDatetime));
            Assert.Equal("48/1,51/1,30/1", exif.GetAttribute(ExifInterface.TagGpsLatitude));
            Assert.Equal("N", exif.GetAttribute(ExifInterface.TagGpsLatitudeRef));
            Assert.Equal(original, File.ReadAllBytes(kept));
            Assert.Equal((67, 100), Size(notOverwritten.Data));
        }

        [Fact]
        public async Task ResizeImageAndOverride_overwrites_the_file_within_the_bounds_with_its_exif()
        {
            var path = Save(Picture(300, 200), (ExifInterface.TagMake, "Maker"));

            // 300x200 with no orientation tag fits 60x60 as 60x40.
            var data = await service.ResizeImageAndOverride(path, 60, 60, ImageFormat.JPEG);

            Assert.Equal(File.ReadAllBytes(path), data);
            Assert.Equal((60, 40), Size(data));
            Assert.Equal("Maker", new ExifInterface(path).GetAttribute(ExifInterface.TagMake));
        }

        [Theory]
        [InlineData(new byte[] { 0xFF, 0xD8, 0xFF, 0xE0 }, ImageFormat.JPEG)]
        [InlineData(new byte[] { 0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A, 0x1A, 0x0A }, ImageFormat.PNG)]
        [InlineData(new byte[] { 0x47, 0x49, 0x46, 0x38, 0x39, 0x61, 0x01, 0x00 }, ImageFormat.OTHER)]
        [InlineData(new byte[] { 0xFF, 0xD8 }, ImageFormat.OTHER)]
        [InlineData(new byte[] { 0x89, 0x50, 0x4E, 0x47 }, ImageFormat.OTHER)]
        public void GetImageFormat_reads_the_signature(byte[] data, ImageFormat format)
        {
            Assert.Equal(format, service.GetImageFormat(data));
        }

        [Fact]
        public void HidePicturesInGalery_makes_the_folder_and_its_nomedia_file()
        {
            var pictures = Path.Combine(folder, "pictures");

            // The pictures folder does not exist yet, so the call must create it as well as the
            // file.
            service.HidePicturesInGalery(pictures);

            // The file is closed: it opens with no sharing.
            File.Open(Path.Combine(pictures, ".nomedia"), FileMode.Open, FileAccess.ReadWrite, FileShare.None).Dispose();
        }

        [Theory]
        [InlineData(-33.8568, -151.2153, -33.856666667, -151.215277778, ExifGpsLatitudeRef.South, ExifGpsLongitudeRef.West)]
        [InlineData(48.8584, 2.2945, 48.858333333, 2.294444444, ExifGpsLatitudeRef.North, ExifGpsLongitudeRef.East)]
        public async Task SaveExifTagGPS_and_Make_are_read_back_by_GetInfo(double latitude, double longitude, double expectedLatitude, double expectedLongitude,
            ExifGpsLatitudeRef latitudeRef, ExifGpsLongitudeRef longitudeRef)
        {
            // Saved with no tags, so the orientation of 1 at the end is the default for an
            // untagged file.
            var path = Save(Picture(20, 20));

            await service.SaveExifTagGPS(path, latitude, longitude);
            service.SaveExifTagMake(path, "Maker");
            var info = await service.GetInfo(path);

            // The comparison is to 8 decimal places.
            Assert.Equal(expectedLatitude, info.GpsLatitude.Value, 8);
            Assert.Equal(expectedLongitude, info.GpsLongitude.Value, 8);
            Assert.Equal(latitudeRef, info.GpsLatitudeRef);
            Assert.Equal(longitudeRef, info.GpsLongitudeRef);
            Assert.Equal("Maker", info.Make);
            Assert.Equal(1, info.Orientation);
        }

        [Fact]
        public async Task GetInfo_of_a_file_with_no_exif_has_no_coordinates()
        {
            var path = Path.Combine(folder, "plain.jpg");
            // Written directly rather than through Save, so the file never passes through
            // SaveAttributes.
            File.WriteAllBytes(path, Picture(20, 20));

            var info = await service.GetInfo(path);

            Assert.Equal(1, info.Orientation);
            Assert.Null(info.GpsLatitude);
            Assert.Null(info.GpsLongitude);
            // With no GPS data, each reference is Unknown and each coordinate is null, not zero.
            Assert.Equal(ExifGpsLatitudeRef.Unknown, info.GpsLatitudeRef);
            Assert.Equal(ExifGpsLongitudeRef.Unknown, info.GpsLongitudeRef);
        }

        [Fact]
        public async Task SetExif_copies_the_listed_tags_of_GetExif_onto_another_file()
        {
            var source = Save(Picture(20, 20), (ExifInterface.TagModel, "Model"), (ExifInterface.TagFNumber, "28/10"),
                (ExifInterface.TagGpsAltitude, "35/1"), (ExifInterface.TagGpsAltitudeRef, "0"), (ExifInterface.TagDatetimeDigitized, "2024:05:17 10:20:30"));
            var target = Path.Combine(folder, "target.jpg");
            File.WriteAllBytes(target, Picture(30, 10));

            // The target keeps its own 30x10 pixels; only the tags are copied.
            service.SetExif(target, await service.GetExif(source));

            var copied = new ExifInterface(target);
            foreach (var tag in new[] { ExifInterface.TagModel, ExifInterface.TagFNumber, ExifInterface.TagGpsAltitude, ExifInterface.TagGpsAltitudeRef, ExifInterface.TagDatetimeDigitized })
                Assert.Equal(new ExifInterface(source).GetAttribute(tag), copied.GetAttribute(tag));
            Assert.Equal((30, 10), Size(File.ReadAllBytes(target)));
        }
    }
}
