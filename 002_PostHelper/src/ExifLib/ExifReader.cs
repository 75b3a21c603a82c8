using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using ExifMetaData;

namespace ExifLib
{
    /// <summary>
    /// Reads the EXIF block (APP1) of a JPEG from the stream's start: IFD0, the Exif sub-IFD and
    /// IFD1 with its thumbnail, in either byte order. The stream stays open and is the caller's.
    /// </summary>
    public class ExifReader : IDisposable
    {
        class Entry
        {
            public ushort Type;
            public int Count;
            public int At;          // where the value starts in Data
            public byte[] Data;
            public bool Big;
        }

        // Bytes per value of the TIFF field types 1 (BYTE) to 10 (SRATIONAL)
        static readonly int[] TypeSizes = { 0, 1, 1, 2, 4, 8, 1, 1, 2, 4, 8 };

        readonly byte[] _tiff;      // the TIFF header and its IFDs; their offsets count from here
        readonly bool _bigEndian;
        readonly Dictionary<ushort, Entry> _tags = new Dictionary<ushort, Entry>();
        readonly Dictionary<ushort, Entry> _thumbnailTags = new Dictionary<ushort, Entry>();

        public ExifReader(Stream stream)
        {
            stream.Seek(0, SeekOrigin.Begin);
            if (ExifMDReader.GetUInt16(Read(stream, 2), 0, true) != 0xFFD8)
                throw new ExifLibException("Not a JPEG file");
            while (_tiff == null)
            {
                byte[] segment = Read(stream, 4);
                if (segment[0] != 0xFF || segment[1] == 0xDA)
                    throw new ExifLibException("No EXIF block");
                byte[] data = Read(stream, ExifMDReader.GetUInt16(segment, 2, true) - 2);
                if (segment[1] == 0xE1 && data.Length > 14 && Encoding.ASCII.GetString(data, 0, 6) == "Exif\0\0")
                    _tiff = data.Skip(6).ToArray();
            }
            if (_tiff[0] == 'I' && _tiff[1] == 'I') _bigEndian = false;
            else if (_tiff[0] == 'M' && _tiff[1] == 'M') _bigEndian = true;
            else throw new ExifLibException("Unknown byte order");

            uint next = ReadIfd(_tiff, ExifMDReader.GetUInt32(_tiff, 4, _bigEndian), 0, _bigEndian, _tags);
            object exifOffset;
            if (GetTagValue(0x8769, out exifOffset))
                ReadIfd(_tiff, Convert.ToInt64(exifOffset), 0, _bigEndian, _tags);
            if (next != 0)
                ReadIfd(_tiff, next, 0, _bigEndian, _thumbnailTags);
        }

        static byte[] Read(Stream stream, int count)
        {
            byte[] data = new byte[Math.Max(count, 0)];
            int read = 0, n;
            while (read < data.Length && (n = stream.Read(data, read, data.Length - read)) > 0)
                read += n;
            if (read < data.Length)
                throw new ExifLibException("Unexpected end of file");
            return data;
        }

        /// <summary>
        /// Adds the entries of the IFD at data[at] to entries; values longer than four bytes lie at
        /// origin plus their offset, and those outside data are left out. Returns the next IFD's offset.
        /// </summary>
        static uint ReadIfd(byte[] data, long at, long origin, bool big, Dictionary<ushort, Entry> entries)
        {
            if (at < 0 || at + 2 > data.Length)
                return 0;
            int count = ExifMDReader.GetUInt16(data, (int)at, big);
            long end = at + 2 + count * 12;
            for (int p = (int)at + 2; p + 12 <= Math.Min(end, data.Length); p += 12)
            {
                var e = new Entry { Type = ExifMDReader.GetUInt16(data, p + 2, big), Count = (int)ExifMDReader.GetUInt32(data, p + 4, big), Data = data, Big = big };
                long size = e.Type < TypeSizes.Length ? (long)TypeSizes[e.Type] * e.Count : 0;
                long value = size <= 4 ? p + 8 : origin + ExifMDReader.GetUInt32(data, p + 8, big);
                if (size > 0 && value >= 0 && value + size <= data.Length)
                {
                    e.At = (int)value;
                    entries[ExifMDReader.GetUInt16(data, p, big)] = e;
                }
            }
            return end + 4 <= data.Length ? ExifMDReader.GetUInt32(data, (int)end, big) : 0;
        }

        /// <summary>
        /// ASCII gives a string, BYTE and UNDEFINED a byte[], the other types a number (a double
        /// for rationals) or, for more than one value, an object[]. With fractions a rational gives
        /// int[] { numerator, denominator, ... } instead, and any other type null.
        /// </summary>
        static object Decode(Entry e, bool fractions)
        {
            int size = TypeSizes[e.Type];
            if (fractions)
                return size != 8 ? null : Enumerable.Range(0, e.Count * 2).Select(i => ExifMDReader.GetInt32(e.Data, e.At + i * 4, e.Big)).ToArray();
            if (e.Type == 2)
                return Encoding.ASCII.GetString(e.Data, e.At, e.Count).Split('\0')[0];
            if (size == 1)
                return e.Data.Skip(e.At).Take(e.Count).ToArray();
            object[] values = Enumerable.Range(0, e.Count).Select(i =>
            {
                int p = e.At + i * size;
                switch (e.Type)
                {
                    case 3: return (object)ExifMDReader.GetUInt16(e.Data, p, e.Big);
                    case 4: return ExifMDReader.GetUInt32(e.Data, p, e.Big);
                    case 5: return (double)ExifMDReader.GetUInt32(e.Data, p, e.Big) / ExifMDReader.GetUInt32(e.Data, p + 4, e.Big);
                    case 8: return (short)ExifMDReader.GetUInt16(e.Data, p, e.Big);
                    case 9: return ExifMDReader.GetInt32(e.Data, p, e.Big);
                    default: return (double)ExifMDReader.GetInt32(e.Data, p, e.Big) / ExifMDReader.GetInt32(e.Data, p + 4, e.Big);
                }
            }).ToArray();
            return values.Length == 1 ? values[0] : values;
        }

        /// <summary>
        /// False when the tag is absent or its value is no T; an int[] asks for a rational's
        /// numerators and denominators.
        /// </summary>
        public bool GetTagValue<T>(ushort tagID, out T result)
        {
            Entry e;
            object value = _tags.TryGetValue(tagID, out e) ? Decode(e, typeof(T) == typeof(int[])) : null;
            result = value is T ? (T)value : default(T);
            return value is T;
        }

        /// <summary>The JPEG thumbnail that IFD1 points at, or null.</summary>
        public byte[] GetJpegThumbnailBytes()
        {
            Entry start, length;
            if (!_thumbnailTags.TryGetValue(0x0201, out start) || !_thumbnailTags.TryGetValue(0x0202, out length))
                return null;
            long at = Convert.ToInt64(Decode(start, false)), count = Convert.ToInt64(Decode(length, false));
            return at + count <= _tiff.Length ? _tiff.Skip((int)at).Take((int)count).ToArray() : null;
        }

        /// <summary>
        /// The entries of this file's MakerNote, decoded as GetTagValue does. Canon's start at once,
        /// Olympus's after "OLYMP\0" and two bytes, Nikon's after "Nikon\0\x01" (style 1), after
        /// "Nikon\0\x02", two bytes and a TIFF header of their own (style 3), else at once (style 2).
        /// Their offsets count from the file's TIFF header except in style 3. Other makers give none.
        /// </summary>
        public Dictionary<ushort, object> GetMakerNotes(byte[] notes)
        {
            var entries = new Dictionary<ushort, Entry>();
            string make, header = Encoding.ASCII.GetString(notes, 0, Math.Min(notes.Length, 8));
            GetTagValue((ushort)ExifTags.Make, out make);
            var maker = Enum.GetValues(typeof(EquipmentManufacturer)).Cast<EquipmentManufacturer>()
                .FirstOrDefault(m => (make ?? "").StartsWith(m.ToString(), StringComparison.OrdinalIgnoreCase));
            long origin = -_tags[(ushort)ExifTags.MakerNote].At, start = 0;
            bool big = _bigEndian;
            if (maker == EquipmentManufacturer.Olympus && header.StartsWith("OLYMP\0"))
                start = 8;
            else if (maker == EquipmentManufacturer.Nikon && header.StartsWith("Nikon\0\x02") && notes.Length > 18)
            {
                origin = 10;
                big = notes[10] == 'M';
                start = origin + ExifMDReader.GetUInt32(notes, 14, big);
            }
            else if (maker == EquipmentManufacturer.Nikon && header.StartsWith("Nikon\0\x01"))
                start = 8;
            else if (maker != EquipmentManufacturer.Canon && maker != EquipmentManufacturer.Nikon)
                return new Dictionary<ushort, object>();
            ReadIfd(notes, start, origin, big, entries);
            return entries.ToDictionary(p => p.Key, p => Decode(p.Value, false));
        }

        public void Dispose()
        {
        }
    }

    /// <summary>
    /// Enum containing all Exif TagIDs that this library knows how to read. 
    /// </summary>
    public enum ExifTags : ushort
    {
        /// <summary>0x010e</summary>
        ImageDescription = 0x010e, // Used by e.g. Powershot SX110, G10, EOS 5dMkII

        /// <summary>0x010f</summary>
        Make = 0x010f,

        /// <summary>0x0110</summary>
        Model = 0x0110,

        /// <summary>0x0131</summary>
        Software = 0x0131,

        /// <summary>0x0132</summary>
        DateTime = 0x0132,

        /// <summary>0x013b</summary>
        Artist = 0x013b,

        /// <summary>0x8298</summary>
        Copyright = 0x8298,

        /// <summary>0x829a</summary>
        ExposureTime = 0x829a,

        /// <summary>0x829d</summary>
        FNumber = 0x829d,

        /// <summary>0x8822</summary>
        ExposureProgram = 0x8822,

        /// <summary>0x8824</summary>
        SpectralSensitivity = 0x8824,

        /// <summary>0x8827</summary>
        ISOSpeedRatings = 0x8827,

        /// <summary>0x8828</summary>
        OECF = 0x8828,

        /// <summary>0x9000</summary>
        ExifVersion = 0x9000,

        /// <summary>0x9003</summary>
        DateTimeOriginal = 0x9003,

        /// <summary>0x9004</summary>
        DateTimeDigitized = 0x9004,

        /// <summary>0x9201</summary>
        ShutterSpeedValue = 0x9201,

        /// <summary>0x9202</summary>
        ApertureValue = 0x9202,

        /// <summary>0x9204</summary>
        ExposureBiasValue = 0x9204,

        /// <summary>0x9205</summary>
        MaxApertureValue = 0x9205,

        /// <summary>0x9206</summary>
        SubjectDistance = 0x9206,

        /// <summary>0x9207</summary>
        MeteringMode = 0x9207,

        /// <summary>0x9209</summary>
        Flash = 0x9209,

        /// <summary>0x920a</summary>
        FocalLength = 0x920a,

        /// <summary>0x927c</summary>
		MakerNote = 0x927c, // Makernote, often manufacturer-specific proprietary info.

        /// <summary>0x9286</summary>
        UserComment = 0x9286,

        /// <summary>0xa001</summary>
        ColorSpace = 0xa001,

        /// <summary>0xa215</summary>
        ExposureIndex = 0xa215,

        /// <summary>0xa402</summary>
        ExposureMode = 0xa402,

        /// <summary>0xa403</summary>
        WhiteBalance = 0xa403,

        /// <summary>0xa405</summary>
        FocalLengthIn35mmFilm = 0xa405,

        /// <summary>Used by Canon EOS 7D</summary>
        LensSpecification = 0xa432,

        /// <summary>Used by Canon EOS 7D</summary>
        LensMake = 0xa433,

        /// <summary>Used by Canon EOS 7D</summary>
        LensModel = 0xa434
    }

    /// <summary>
    /// Enum of camera manufacturers
    /// </summary>
    public enum EquipmentManufacturer
    {
        /// <summary>
        /// Unknown is 0, so a default-initialised value means no manufacturer was recognised.
        /// </summary>
        Unknown,
        Canon,
        Fujifilm,
        KonicaMinolta,
        Nikon,
        Olympus,
        Pentax,
        Sony
    };

    /// <summary>
    /// Enum of the different type of MakerNotes.
    /// </summary>
    public enum MakerNoteType
    {
        /// <summary>
        /// Unknown is 0 and so is the default. Nikon1 goes with MakerNoteIdNikon1, while Nikon2 and
        /// Nikon3 go with MakerNoteIdNikon.
        /// </summary>
        Unknown,
        Nikon1,
        Nikon2,
        Nikon3
    };

    /// <summary>
    /// MakerNote tag IDs recognized by Canon cameras
    /// </summary>
    public enum MakerNoteIdCanon : ushort
    {
        /// <summary>
        /// These are tag IDs inside the MakerNote, not offsets. IDs 1 and 4 point to the records
        /// described by the two offset enums below.
        /// </summary>
        CameraSettings1 = 1, // Camera settings (struct)

        CameraSettings2 = 4, // Camera settings (struct) 

        ImageType = 6,
        FirmwareVersion = 7,
        ImageNumber = 8,
        OwnerName = 9, // Used by EOS 5DmkII
        SerialNumber = 12,
        CustomFunctions = 15, // Used by EOS 5DmkII
    }

    /// <summary>
    /// Offsets within Canon CameraSettings1 array (which is in MakerNote of Exif Data)
    /// (From ExifTool)
    /// </summary>
    public enum CanonCameraSettings1Offsets : int
    {
        /// <summary>
        /// Values are byte offsets into the CameraSettings1 record and rise in steps of two. Keep
        /// any new entry at an even offset.
        /// </summary>
        Length = 0, // RecordLength
        MacroMode = 2,
        SelfTimer = 4,
        Quality = 6,

        FlashMode = 8,
        DriveMode = 10,
        /// <summary>
        /// Offsets 12, 16 and 18 are left unnamed, so a reader skips them.
        /// </summary>
        FocusMode = 14,
        ImageSize = 20,

        EasyShootingMode = 22,
        DigitalZoom = 24, // 0=none, 1=2x, 2=4x, 3=Other, 4=2x2x

        Contrast = 26, // -1 = low, 0 = normal, 1 = high
        Saturation = 28,
        Sharpness = 30,
        ISOSpeed = 32, // 0 = not specified

        MeteringMode = 34,
        FocusType = 36, // 0 = Manual, 1 = Auto, 3 = Close-up, 8 = Locked, 9 = Infinity

        AutoFocusPoint = 38, // Canon numbers the points from 1 to 7
        ExposureMode = 40, // Canon exposure mode: 5. Tv-priority, 6. Av-priority, 7. Manual
        /// <summary>
        /// Offsets 42 and 44 are left unnamed.
        /// </summary>
        FocalLengthMax = 46,

        FocalLengthMin = 48,
        FocalUnitsPerMm = 50, // number of units per mm (i.e., for a value of 12.4 this would be returned as 12.4000000)

        /// <summary>
        /// Offsets 52 and 54 are left unnamed.
        /// </summary>
        FlashActivity = 56, // Canon number indicating source of flash - 0=Did not fire, 1=Fired, 2=?, 3=Did not fire
        FlashDetails = 58, // D0-E0=(orientation) e.g. 00=Off, 01=n/a, 02=Camera, 03=Reserved, 04=Pos A
        // D2=(hotshoe) e.g. 08=External_E-TTL, 10=External_flash, 11=Internal_flash, 14=External_E-TTL II
        // D4=(bounce) e.g. 20=Bounce_off, 24=Direct_or_bounce
        // D7=(zoom) e.g. 80=Normal_zoom, C0=Manual head zooming
        FocusMode2 = 64
    }

    /// <summary>
    /// Offsets within Canon CameraSettings2 array (which is in MakerNote of Exif Data)
    /// (From ExifTool)
    /// </summary>
    public enum CanonCameraSettings2Offsets : int
    {
        /// <summary>
        /// Offsets count from the start of the CameraSettings2 record, not CameraSettings1, so the
        /// same number means different fields in the two enums.
        /// </summary>
        Length = 0, // RecordLength
        WhiteBalance = 14,
        SequenceNumber = 18,
        AFPointUsed = 28,
        FlashBias = 30,
        SubjectDistance = 38
    }

    /// <summary>
    /// MakerNote tag IDs recognized by Nikon cameras, styles 2 and 3
    /// (From ExifTool)
    /// </summary>
    public enum MakerNoteIdNikon : ushort
    {
        /// <summary>
        /// Styles 2 and 3 share these IDs. Style 1 reuses some of the same numbers with other
        /// meanings: 0x0003 is ColorMode here but Quality in MakerNoteIdNikon1. Always pick the
        /// enum from the MakerNote style.
        /// </summary>
        MakerNoteVersion = 0x0001, // Version of Nikon makernote used
        ISOSpeed = 0x0002, // ISO speed setting - even for some cameras that have a native ISO range starting at 100, a setting of 0 here means Auto ISO, and 1 means ISO 100
        ColorMode = 0x0003,
        Quality = 0x0004,
        WhiteBalance = 0x0005,
        Sharpening = 0x0006,
        FocusMode = 0x0007,
        FlashSetting = 0x0008, // Flash sensitivity, e.g. "Normal"
        AutoFlashMode = 0x0009, // Flash mode for cameras that have an auto-flash mode, e.g. "Did Not Fire"
        WhiteBalanceBias = 0x000b,

        FlashCompensation = 0x0012, // (APEX value)
        ISOSpeedRequested = 0x0013, 
        CornerCoordinates = 0x0016, // Pixel coordinates of the 4 corners of the image area, in the order upper-left, upper-right, lower-right, lower-left. Often an odd-sized image is reported as even sized, and vice versa, in which case you can tell the true dimensions this way.

        FlashBracketCompensation = 0x0018,
        AEBracketCompensation = 0x0019,

        ToneCompensation = 0x0081,
        AuxiliaryLens = 0x0082,
        LensType = 0x0083,
        LensAttached = 0x0084,
        ManualFocusDistance = 0x0085,

        DigitalZoomRatio = 0x0086,
        FlashUsed = 0x0087,
        AutoFocusArea = 0x0088,
        BracketingAndShootingMode = 0x0089,

        ColorSpace = 0x008D,
        ShutterReleases = 0x00A7
    }

    /// <summary>
    /// MakerNote tag IDs recognized by Nikon cameras, style 1
    /// (From ExifTool)
    /// </summary>
    public enum MakerNoteIdNikon1 : ushort
    {
        /// <summary>
        /// Pick this table only for Nikon1 MakerNotes. Its IDs collide with MakerNoteIdNikon:
        /// 0x0004 is Quality there and ColorMode here.
        /// </summary>
        Quality = 0x0003,
        ColorMode = 0x0004,
        ImageAdjustment = 0x0005,
        ISOSpeed = 0x0006,
        WhiteBalance = 0x0007,
        DigitalZoomRatio = 0x000A,
        Converter = 0x000B
    }

    /// <summary>
    /// MakerNote tag IDs recognized by Olympus cameras
    /// (From ExifTool)
    /// </summary>
    public enum MakerNoteIdOlympus : ushort
    {
        /// <summary>
        /// MakerNoteVersion is 0, the default of this enum, so an unset value looks the same as
        /// this tag.
        /// </summary>
        MakerNoteVersion = 0x0000, 
        CameraSettings1 = 0x0001, 
        CameraSettings2 = 0x0003, 
        ColorMode = 0x0101,
        Quality1 = 0x0102,
        Quality2 = 0x0103,
        SpecialMode = 0x0200,
        JpegQuality = 0x0201,
        Macro = 0x0202,
        DigitalZoomRatio = 0x0204,
        FirmwareVersion = 0x0207,
        CameraID = 0x0209,
        FlashMode = 0x1000,
        Bracket = 0x1002,
        FocusMode = 0x100B,
        FocusDistance = 0x100c,
        Zoom = 0x100D,
        MacroFocus = 0x100E,
        Sharpness = 0x100f,
        WhiteBalance = 0x1015,
        SerialNumber = 0x101a,
        FlashBias = 0x1023,
        Contrast = 0x1029,
        SharpnessFactor = 0x102a
    }
}
