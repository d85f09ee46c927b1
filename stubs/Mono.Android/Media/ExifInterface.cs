// Stand-in for Android: Android.Media.ExifInterface, the EXIF tags of a JPEG file, read and written
// through System.Drawing's property items (text tags as text, numbers as Android writes them).
using System;
using System.Collections.Generic;
using System.Drawing.Imaging;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;

namespace Android.Media
{
    public class ExifInterface : Java.Lang.Object
    {
        public const string TagDatetime = "DateTime";
        public const string TagExposureTime = "ExposureTime";
        public const string TagFNumber = "FNumber";
        public const string TagFlash = "Flash";
        public const string TagFocalLength = "FocalLength";
        public const string TagGpsAltitude = "GPSAltitude";
        public const string TagGpsAltitudeRef = "GPSAltitudeRef";
        public const string TagGpsDatestamp = "GPSDateStamp";
        public const string TagGpsLatitude = "GPSLatitude";
        public const string TagGpsLatitudeRef = "GPSLatitudeRef";
        public const string TagGpsLongitude = "GPSLongitude";
        public const string TagGpsLongitudeRef = "GPSLongitudeRef";
        public const string TagGpsProcessingMethod = "GPSProcessingMethod";
        public const string TagGpsTimestamp = "GPSTimeStamp";
        public const string TagImageLength = "ImageLength";
        public const string TagImageWidth = "ImageWidth";
        public const string TagIsoSpeedRatings = "ISOSpeedRatings";
        public const string TagMake = "Make";
        public const string TagModel = "Model";
        public const string TagOrientation = "Orientation";
        public const string TagWhiteBalance = "WhiteBalance";

        // EXIF tag number and type (2 text, 3 short, 4 long, 5 rational, 7 undefined) of each name.
        private static readonly Dictionary<string, Tuple<int, short>> s_tags = new Dictionary<string, Tuple<int, short>>
        {
            { TagDatetime, Tuple.Create(0x0132, (short)2) }, { TagExposureTime, Tuple.Create(0x829a, (short)5) },
            { TagFNumber, Tuple.Create(0x829d, (short)5) }, { TagFlash, Tuple.Create(0x9209, (short)3) },
            { TagFocalLength, Tuple.Create(0x920a, (short)5) }, { TagGpsAltitude, Tuple.Create(0x0006, (short)5) },
            { TagGpsAltitudeRef, Tuple.Create(0x0005, (short)1) }, { TagGpsDatestamp, Tuple.Create(0x001d, (short)2) },
            { TagGpsLatitude, Tuple.Create(0x0002, (short)5) }, { TagGpsLatitudeRef, Tuple.Create(0x0001, (short)2) },
            { TagGpsLongitude, Tuple.Create(0x0004, (short)5) }, { TagGpsLongitudeRef, Tuple.Create(0x0003, (short)2) },
            { TagGpsProcessingMethod, Tuple.Create(0x001b, (short)7) }, { TagGpsTimestamp, Tuple.Create(0x0007, (short)5) },
            { TagImageLength, Tuple.Create(0x0101, (short)4) }, { TagImageWidth, Tuple.Create(0x0100, (short)4) },
            { TagIsoSpeedRatings, Tuple.Create(0x8827, (short)3) }, { TagMake, Tuple.Create(0x010f, (short)2) },
            { TagModel, Tuple.Create(0x0110, (short)2) }, { TagOrientation, Tuple.Create(0x0112, (short)3) },
            { TagWhiteBalance, Tuple.Create(0xa403, (short)3) },
        };

        private readonly string m_path;
        private readonly Dictionary<string, string> m_values = new Dictionary<string, string>();

        public ExifInterface(string filename)
        {
            m_path = filename;
            using (var stream = File.OpenRead(filename))
            using (var image = System.Drawing.Image.FromStream(stream, false, false))
            {
                foreach (PropertyItem item in image.PropertyItems)
                {
                    var name = s_tags.FirstOrDefault(t => t.Value.Item1 == item.Id).Key;
                    // Tags outside the table are not read, so GetAttribute gives null for them
                    // here, even where Android's ExifInterface would read them.
                    if (name != null)
                    {
                        m_values[name] = Read(item);
                    }
                }
                m_values[TagImageWidth] = image.Width.ToString(CultureInfo.InvariantCulture);
                m_values[TagImageLength] = image.Height.ToString(CultureInfo.InvariantCulture);
            }
        }

        private static string Read(PropertyItem item)
        {
            switch (item.Type)
            {
                case 2:
                case 7:
                    return Encoding.ASCII.GetString(item.Value).TrimEnd('\0');
                case 1:
                    return item.Value.Length > 0 ? item.Value[0].ToString(CultureInfo.InvariantCulture) : "";
                // Only the first value of a short or long tag is read, whereas Android joins every
                // value with commas.
                case 3:
                    return BitConverter.ToUInt16(item.Value, 0).ToString(CultureInfo.InvariantCulture);
                case 4:
                    return BitConverter.ToUInt32(item.Value, 0).ToString(CultureInfo.InvariantCulture);
                default:
                    var parts = new List<string>();
                    for (int i = 0; i + 8 <= item.Value.Length; i += 8)
                    {
                        parts.Add(BitConverter.ToUInt32(item.Value, i) + "/" + BitConverter.ToUInt32(item.Value, i + 4));
                    }
                    return string.Join(",", parts);
            }
        }

        public string GetAttribute(string tag)
        {
            string value;
            return m_values.TryGetValue(tag, out value) ? value : null;
        }

        public int GetAttributeInt(string tag, int defaultValue)
        {
            int value;
            return int.TryParse(GetAttribute(tag), NumberStyles.Integer, CultureInfo.InvariantCulture, out value) ? value : defaultValue;
        }

        public void SetAttribute(string tag, string value)
        {
            if (value == null)
            {
                m_values.Remove(tag);
            }
            else
            {
                m_values[tag] = value;
            }
        }

        /// <summary>Writes the tags into the file (the JPEG is saved again with them).</summary>
        public void SaveAttributes()
        {
            byte[] original = File.ReadAllBytes(m_path);
            using (var stream = new MemoryStream(original))
            using (var image = System.Drawing.Image.FromStream(stream))
            {
                // A tag removed through SetAttribute with null is not taken out of the image, so
                // the saved file still holds it, unlike Android's save.
                foreach (var pair in m_values)
                {
                    Tuple<int, short> tag;
                    if (!s_tags.TryGetValue(pair.Key, out tag) || pair.Key == TagImageWidth || pair.Key == TagImageLength)
                    {
                        continue;
                    }
                    var item = (PropertyItem)System.Runtime.Serialization.FormatterServices.GetUninitializedObject(typeof(PropertyItem));
                    item.Id = tag.Item1;
                    item.Type = tag.Item2;
                    item.Value = Write(tag.Item2, pair.Value);
                    item.Len = item.Value.Length;
                    image.SetPropertyItem(item);
                }
                // The whole JPEG is encoded again by System.Drawing, whereas Android rewrites only
                // the EXIF data and leaves the compressed image as it was.
                image.Save(m_path, ImageFormat.Jpeg);
            }
        }

        private static byte[] Write(short type, string value)
        {
            switch (type)
            {
                case 2:
                case 7:
                    return Encoding.ASCII.GetBytes(value + "\0");
                case 1:
                    return new[] { byte.Parse(value, CultureInfo.InvariantCulture) };
                case 3:
                    return BitConverter.GetBytes(ushort.Parse(value, CultureInfo.InvariantCulture));
                case 4:
                    return BitConverter.GetBytes(uint.Parse(value, CultureInfo.InvariantCulture));
                default:
                    var bytes = new List<byte>();
                    foreach (string part in value.Split(','))
                    {
                        string[] fraction = part.Split('/');
                        bytes.AddRange(BitConverter.GetBytes(uint.Parse(fraction[0], CultureInfo.InvariantCulture)));
                        bytes.AddRange(BitConverter.GetBytes(fraction.Length > 1 ? uint.Parse(fraction[1], CultureInfo.InvariantCulture) : 1u));
                    }
                    return bytes.ToArray();
            }
        }
    }
}
