// Stand-in for Android.Media.ExifInterface (Mono.Android): reads the JPEG's EXIF (IFD0, Exif IFD,
// GPS IFD) into tag-name strings in Android's forms, and writes them back as the file's EXIF
// segment, the image data untouched. Only the tags below are known.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace Android.Media
{
    public class ExifInterface
    {
        public const string TagImageWidth = "ImageWidth";
        public const string TagImageLength = "ImageLength";
        public const string TagMake = "Make";
        public const string TagModel = "Model";
        public const string TagOrientation = "Orientation";
        public const string TagDatetime = "DateTime";
        public const string TagExposureTime = "ExposureTime";
        public const string TagFNumber = "FNumber";
        public const string TagDatetimeDigitized = "DateTimeDigitized";
        public const string TagFlash = "Flash";
        public const string TagFocalLength = "FocalLength";
        public const string TagSubsecTime = "SubSecTime";
        public const string TagWhiteBalance = "WhiteBalance";
        public const string TagGpsLatitudeRef = "GPSLatitudeRef";
        public const string TagGpsLatitude = "GPSLatitude";
        public const string TagGpsLongitudeRef = "GPSLongitudeRef";
        public const string TagGpsLongitude = "GPSLongitude";
        public const string TagGpsAltitudeRef = "GPSAltitudeRef";
        public const string TagGpsAltitude = "GPSAltitude";
        public const string TagGpsTimestamp = "GPSTimeStamp";
        public const string TagGpsProcessingMethod = "GPSProcessingMethod";
        public const string TagGpsDatestamp = "GPSDateStamp";

        // TIFF types: 1 byte, 2 ascii, 3 short, 4 long, 5 rational, 7 undefined.
        static readonly int[] TypeSizes = { 0, 1, 1, 2, 4, 8, 1, 1, 2, 4, 8, 4, 8 };
        const int IFD0 = 0, EXIF = 1, GPS = 2;
        static readonly int[] Pointers = { 0, 0x8769, 0x8825 };

        // In tag order within each IFD, as TIFF wants them written.
        static readonly (string Name, int Ifd, int Id, int Type)[] Tags =
        {
            (TagImageWidth, IFD0, 0x100, 4), (TagImageLength, IFD0, 0x101, 4), (TagMake, IFD0, 0x10F, 2),
            (TagModel, IFD0, 0x110, 2), (TagOrientation, IFD0, 0x112, 3), (TagDatetime, IFD0, 0x132, 2),
            (TagExposureTime, EXIF, 0x829A, 5), (TagFNumber, EXIF, 0x829D, 5), ("ISOSpeedRatings", EXIF, 0x8827, 3),
            (TagDatetimeDigitized, EXIF, 0x9004, 2), (TagFlash, EXIF, 0x9209, 3), (TagFocalLength, EXIF, 0x920A, 5),
            (TagSubsecTime, EXIF, 0x9290, 2), ("SubSecTimeOriginal", EXIF, 0x9291, 2), ("SubSecTimeDigitized", EXIF, 0x9292, 2),
            (TagWhiteBalance, EXIF, 0xA403, 3),
            (TagGpsLatitudeRef, GPS, 1, 2), (TagGpsLatitude, GPS, 2, 5), (TagGpsLongitudeRef, GPS, 3, 2),
            (TagGpsLongitude, GPS, 4, 5), (TagGpsAltitudeRef, GPS, 5, 1), (TagGpsAltitude, GPS, 6, 5),
            (TagGpsTimestamp, GPS, 7, 5), (TagGpsProcessingMethod, GPS, 0x1B, 7), (TagGpsDatestamp, GPS, 0x1D, 2),
        };

        readonly string filename;
        readonly Dictionary<string, string> attributes = new Dictionary<string, string>();
        readonly byte[] data;
        int tiff;
        bool littleEndian;

        /// <summary>
        /// Only a JPEG's APP1 Exif segment is parsed here, and any other file yields no attributes.
        /// Android's ExifInterface also reads raw formats such as DNG.
        /// </summary>
        public ExifInterface(string filename)
        {
            this.filename = filename;
            data = File.ReadAllBytes(filename);
            var segment = FindExifSegment(data);
            if (segment < 0)
                return;
            tiff = segment + 10;
            littleEndian = data[tiff] == 'I';
            ReadIfd((int)Read(4, 4), IFD0);
        }

        public string GetAttribute(string tag) => attributes.TryGetValue(tag, out var value) ? value : null;

        public int GetAttributeInt(string tag, int defaultValue) => int.TryParse(GetAttribute(tag), out var value) ? value : defaultValue;

        public void SetAttribute(string tag, string value)
        {
            if (value == null)
                attributes.Remove(tag);
            else
                attributes[tag] = value;
        }

        /// <summary>
        /// Rewrites the file with a new EXIF segment after the start of image, in place of the old one.
        /// </summary>
        public void SaveAttributes()
        {
            var old = File.ReadAllBytes(filename);
            if (old.Length < 2 || old[0] != 0xFF || old[1] != 0xD8)
                throw new IOException("ExifInterface only supports saving attributes on JPEG formats.");
            // Only the known tags held in attributes are written, so the file's other EXIF entries
            // and any thumbnail are lost on save. Android's ExifInterface keeps the thumbnail and
            // the many more tags it knows.
            var exif = BuildTiff();
            var segment = FindExifSegment(old);
            var skip = segment < 0 ? 2 : segment + 2 + (old[segment + 2] << 8 | old[segment + 3]);
            using (var file = new BinaryWriter(File.Create(filename)))
            {
                file.Write(old, 0, 2);
                file.Write(new byte[] { 0xFF, 0xE1, (byte)((exif.Length + 8) >> 8), (byte)(exif.Length + 8) });
                file.Write(Encoding.ASCII.GetBytes("Exif\0\0"));
                file.Write(exif);
                if (segment > 2)
                    file.Write(old, 2, segment - 2);
                file.Write(old, skip, old.Length - skip);
            }
        }

        /// <summary>
        /// Offset of the APP1 "Exif" segment among the JPEG's header segments, or -1.
        /// </summary>
        static int FindExifSegment(byte[] d)
        {
            if (d.Length < 4 || d[0] != 0xFF || d[1] != 0xD8)
                return -1;
            for (int p = 2; p + 10 <= d.Length && d[p] == 0xFF && d[p + 1] != 0xDA; p += 2 + (d[p + 2] << 8 | d[p + 3]))
            {
                if (d[p + 1] == 0xE1 && Encoding.ASCII.GetString(d, p + 4, 4) == "Exif")
                    return p;
            }
            return -1;
        }

        long Read(int offset, int size)
        {
            long value = 0;
            for (int i = 0; i < size; i++)
                value |= (long)data[tiff + offset + i] << (8 * (littleEndian ? i : size - 1 - i));
            return value;
        }

        void ReadIfd(int offset, int ifd)
        {
            for (int i = 0, count = (int)Read(offset, 2); i < count; i++)
            {
                int entry = offset + 2 + 12 * i, id = (int)Read(entry, 2), type = (int)Read(entry + 2, 2), n = (int)Read(entry + 4, 4);
                int value = TypeSizes[type] * n > 4 ? (int)Read(entry + 8, 4) : entry + 8;
                var sub = System.Array.IndexOf(Pointers, id);
                if (ifd == IFD0 && sub > 0)
                    ReadIfd((int)Read(entry + 8, 4), sub);
                var tag = Tags.FirstOrDefault(t => t.Ifd == ifd && t.Id == id);
                if (tag.Name != null)
                    attributes[tag.Name] = Format(value, type, n);
            }
        }

        /// <summary>
        /// Text as it is; numbers in decimal, rationals as n/d, several values comma-separated.
        /// </summary>
        string Format(int offset, int type, int count)
        {
            if (type == 2 || type == 7)
                return Encoding.ASCII.GetString(data, tiff + offset, count).TrimEnd('\0');
            int size = TypeSizes[type];
            return string.Join(",", Enumerable.Range(0, count).Select(i => offset + i * size).Select(p =>
                type == 5 || type == 10 ? Read(p, 4) + "/" + Read(p + 4, 4) : Read(p, size).ToString()));
        }

        byte[] BuildTiff()
        {
            var ifds = new[] { new List<(int Id, int Type, int Count, byte[] Data)>(), new(), new() };
            foreach (var tag in Tags.Where(t => attributes.ContainsKey(t.Name)))
                ifds[tag.Ifd].Add(Encode(tag.Id, tag.Type, attributes[tag.Name]));
            // Sub-IFDs follow IFD0, each after the one before, pointed at from IFD0.
            var offset = 8 + IfdSize(ifds[IFD0]) + 12 * ifds.Skip(1).Count(l => l.Count > 0);
            for (int ifd = EXIF; ifd <= GPS; ifd++)
            {
                if (ifds[ifd].Count == 0)
                    continue;
                ifds[IFD0].Add((Pointers[ifd], 4, 1, System.BitConverter.GetBytes(offset)));
                offset += IfdSize(ifds[ifd]);
            }
            var memory = new MemoryStream();
            var writer = new BinaryWriter(memory);
            writer.Write(new byte[] { (byte)'I', (byte)'I', 42, 0, 8, 0, 0, 0 });
            foreach (var entries in ifds.Where(l => l == ifds[IFD0] || l.Count > 0))
            {
                int values = (int)memory.Position + 6 + 12 * entries.Count;
                writer.Write((ushort)entries.Count);
                foreach (var e in entries)
                {
                    writer.Write((ushort)e.Id);
                    writer.Write((ushort)e.Type);
                    writer.Write(e.Count);
                    if (e.Data.Length > 4)
                    {
                        writer.Write(values);
                        values += e.Data.Length + (e.Data.Length & 1);
                    }
                    else
                        writer.Write(e.Data.Concat(new byte[4 - e.Data.Length]).ToArray());
                }
                writer.Write(0);
                foreach (var e in entries.Where(e => e.Data.Length > 4))
                    writer.Write(e.Data.Concat(new byte[e.Data.Length & 1]).ToArray());
            }
            return memory.ToArray();
        }

        static int IfdSize(List<(int Id, int Type, int Count, byte[] Data)> entries)
        {
            return 6 + 12 * entries.Count + entries.Where(e => e.Data.Length > 4).Sum(e => e.Data.Length + (e.Data.Length & 1));
        }

        static (int, int, int, byte[]) Encode(int id, int type, string value)
        {
            if (type == 2 || type == 7)
            {
                var text = Encoding.ASCII.GetBytes(type == 2 ? value + "\0" : value);
                return (id, type, text.Length, text);
            }
            var memory = new MemoryStream();
            var writer = new BinaryWriter(memory);
            var parts = value.Split(',');
            foreach (var part in parts.Select(p => p.Split('/')))
            {
                if (type == 5)
                {
                    writer.Write(uint.Parse(part[0]));
                    writer.Write(part.Length > 1 ? uint.Parse(part[1]) : 1u);
                }
                else if (type == 4)
                    writer.Write(uint.Parse(part[0]));
                else if (type == 3)
                    writer.Write(ushort.Parse(part[0]));
                else
                    writer.Write(byte.Parse(part[0]));
            }
            return (id, type, parts.Length, memory.ToArray());
        }
    }
}
