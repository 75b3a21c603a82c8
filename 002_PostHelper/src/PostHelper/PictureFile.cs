/*
 * Represents one picture for a post, either a local file or an http/https address, with its name,
 * size, URL, EXIF tags and a thumbnail image. The constructor decides which kind it is, fills the
 * path or URL, and calls GetExif to read the tags and pick a thumbnail. GetExif opens the file or
 * downloads the address and hands the stream to ReadExiffromStream. When no embedded thumbnail is
 * found, it decodes the whole image instead. ReadExiffromStream turns every known EXIF tag into a
 * display string, reshapes some values into readable forms and stores them in the Exif object's
 * Tags by tag id.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using ExifLib;
using System.Globalization;
using System.Net;
using System.Security.Cryptography;

namespace PostHelper
{
    public class PictureFile
    {
        string filePath; 
        string fileName;
        string fileUrl;

        Exif fileExif;
        Image thumbnail;
        long _fileLength;

        
        /// <summary>
        /// Set by GetExif when downloading a web picture fails with an error other than an EXIF
        /// read error; Message then holds the exception text.
        /// </summary>
        public bool Failed { get; set; }        //Маркер плохого файла (возможно, битая ссылка)
        public string Message { get; set; }     //Собственно сообщение об ошибке
        public Uri Link { get; set; }           //Переменка для Ури

        public PictureFile(string path)
        {
            Failed = false;
            Uri _uri;

            // Only absolute http or https addresses count as web pictures; anything else, other
            // schemes included, is taken as a local path.
            if (Uri.TryCreate(path, UriKind.Absolute, out _uri) && (_uri.Scheme == Uri.UriSchemeHttp || _uri.Scheme == Uri.UriSchemeHttps))
            {
                // A web picture starts with ImgUrl already set, so the uploaders skip it, and its
                // FileLength stays 0.
                fileUrl = path;
                Link = _uri;
                filePath = "";
                fileName = Path.GetFileName(Link.AbsolutePath);
                ImgExif = GetExif(out Image _newempty);
                Thumbnail = _newempty;
            }
            else
            {
                fileUrl = "";
                filePath = path;
                Link = null;
                fileName = Path.GetFileName(path);
                // Reading Length requires the file to exist; FileInfo throws otherwise, so a
                // missing local file fails the constructor.
                FileInfo inf = new FileInfo(path);
                FileLength = inf.Length;
                ImgExif = GetExif(out Image _newempty);
                Thumbnail= _newempty;
            }
     
           
        }

        public Exif GetExif(out Image t)
        {
            t = null;
            byte[] a = null;
            Exif metadata = new Exif();

            if (String.IsNullOrEmpty(fileUrl))
            {

                // Opened with FileShare.ReadWrite so a file that another program holds open for
                // writing can still be read.
                FileStream stream = new FileStream(filePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
                try
                {
                    metadata = this.ReadExiffromStream(stream, ref t);
                    // With no embedded thumbnail the whole image is loaded and used as the
                    // thumbnail; the same happens when the EXIF reader throws.
                    if (t == null)
                        t = Image.FromFile(filePath);
                }
                catch (ExifLibException)
                {
                    if (t == null)
                        t = Image.FromFile(filePath);
                }
                finally
                {
                    stream.Close();
                }
            }
            else
            {
                try
                {
                    using (WebClient client = new WebClient())
                    {
                        // The whole file is downloaded into memory, and the bytes are kept in a so
                        // that the full image can be decoded below if no thumbnail was found.
                        a = client.DownloadData(Link);
                        using (MemoryStream m = new MemoryStream(a, 0, a.Length))
                        {
                            using (ExifReader reader = new ExifReader(m))
                            {
                                metadata = this.ReadExiffromStream(m, ref t);
                            }
                        }
                    }
                }
                catch (ExifLibException)
                {
                }
                catch (Exception ex)
                {
                    Message = ex.Message;
                    Failed = true;
                }
            }
            // Only true in the web branch after a successful download; for a local file a is never
            // set.
            if (t == null && a != null)
                t = Image.FromStream(new MemoryStream(a));
            return metadata;     
        }

        static string RenderTag(object tagValue)
        {
            // Array values are joined with a comma and a space, so an int array of 1, 2, 3 renders
            // as "1, 2, 3"; anything else uses its own ToString.
            var dbs = tagValue as Array;
            if (dbs != null)
                return String.Join(", ", dbs.Cast<Object>().Select(x => x.ToString()).ToArray());
            return tagValue.ToString();
        }

        Exif ReadExiffromStream(Stream st, ref Image img)
        {
            Exif metadata = new Exif();
            using (ExifReader reader = new ExifReader(st))
            {
                var stream = reader.GetJpegThumbnailBytes();
                // The MemoryStream must stay open as long as the Image lives, so it is not disposed.
                if (stream != null)
                    {
                        //для упрощени. Если файл откроется - то игнорим сообщения
                        img = Image.FromStream(new MemoryStream(stream));
                    }

                // Builds one entry per value of ExifTags, and Cast<ushort> needs the enum's
                // underlying type to be ushort. The Select is lazy, so nothing runs until the
                // ToArray below.
                var z =
                    Enum.GetValues(typeof(ExifTags)).Cast<ushort>().Select(tagID =>
                    {
                        object tagValue;
                        if (reader.GetTagValue(tagID, out tagValue))
                        {
                            if (tagValue is double)
                            {
                                int[] tagDoubles;

                                // A rational tag reported as a double is read again as an int
                                // pair, numerator and denominator; if that read fails, the double
                                // is kept unformatted.
                                if (reader.GetTagValue(tagID, out tagDoubles))
                                    switch ((ExifTags) tagID)
                                    {
                                        case ExifTags.ExposureTime:
                                            // Times of one second or more stay as the plain value;
                                            // shorter ones keep their fraction, such as 1/250.
                                            if (Convert.ToDouble(tagValue) >= 1)
                                                tagValue = string.Format("{0}", tagValue);
                                            else
                                                tagValue = string.Format("{0}/{1}", tagDoubles[0], tagDoubles[1]);
                                            break;
                                        case ExifTags.FNumber:
                                            // English culture forces a dot: 5.6 gives "5.6" and 4
                                            // gives "4.0"; the focal length below is rounded to a
                                            // whole number, 24.7 giving "25".
                                            tagValue = string.Format(new CultureInfo("en"), "{0:0.0}", tagValue);
                                            break;
                                        case ExifTags.FocalLength:
                                            tagValue = string.Format(new CultureInfo("en"), "{0:0}", tagValue);
                                            break;
                                        case ExifTags.ExposureBiasValue:
                                            // _rem is the whole number of stops: the pair is
                                            // divided as integers before rounding, so 5/3 gives 1
                                            // and -7/3 gives 2 after Math.Abs.
                                            decimal _rem = Math.Abs(
                                                Math.Round((decimal) (tagDoubles[0]/tagDoubles[1])));
                                            decimal _multycity;
                                            decimal _magicnumber = 3;
                                            // A zero numerator prints "0" with no sign.
                                            if (tagDoubles[0] == 0)
                                            {
                                                tagValue = string.Format("{0:0}", _rem);
                                                break;
                                            }
                                            string _znak;
                                            if (tagDoubles[0] > 0)
                                                _znak = "+";
                                            else
                                                _znak = "-";
                                            // An exact multiple prints the sign and the whole
                                            // stops, so 6/3 gives "+2".
                                            if (tagDoubles[0]%tagDoubles[1] == 0)
                                            {
                                                tagValue = string.Format("{0}{1}", _znak, _rem);
                                                break;
                                            }
                                            else
                                            {
                                                decimal _num =
                                                    Math.Abs(Math.Abs(tagDoubles[0]) - _rem*Math.Abs(tagDoubles[1]));
                                                // Picks the third or half of a stop: for 5/3 the
                                                // remainder is 2, 3/2 rounds to 2, so the result is
                                                // "+1 2/3"; for 1/3 it is "+1/3", for 3/2 "+1 1/2".
                                                decimal der = Math.Round(tagDoubles[1]/_num);

                                                if (der == _magicnumber)
                                                    _multycity = 1;
                                                else if (tagDoubles[1] == 2*_num)
                                                {
                                                    _multycity = 1;
                                                    _magicnumber = 2;
                                                }
                                                else
                                                    _multycity = 2;


                                                if (_rem != 0)
                                                    tagValue = string.Format("{0}{1} {2}/{3}",
                                                        _znak,
                                                        _rem,
                                                        _multycity,
                                                        _magicnumber);
                                                else
                                                    tagValue = string.Format("{0}{1}/{2}",
                                                        _znak,
                                                        _multycity,
                                                        _magicnumber);
                                                break;
                                            }
                                        default:
                                            // Other rational tags show the value followed by the
                                            // raw pair in parentheses, such as "(1/2)".
                                            tagValue = string.Format("{0} ({1}/{2})", tagValue, tagDoubles[0],
                                                tagDoubles[1]);
                                            break;
                                    }
                            }

                            switch ((ExifTags) tagID)
                            {
                                case ExifTags.ExposureProgram:
                                    // Values 1 to 8 get a name; any other value, 0 included,
                                    // renders as "Auto".
                                    switch (Convert.ToInt32(tagValue))
                                    {
                                        case 1:
                                            tagValue = "Manual";
                                            break;
                                        case 2:
                                            tagValue = "Normal program";
                                            break;
                                        case 3:
                                            tagValue = "Aperture priority";
                                            break;
                                        case 4:
                                            tagValue = "Shutter priority";
                                            break;
                                        case 5:
                                            tagValue = "Creative program";
                                            break;
                                        case 6:
                                            tagValue = "Action program";
                                            break;
                                        case 7:
                                            tagValue = "Portrait mode";
                                            break;
                                        case 8:
                                            tagValue = "Landscape mode";
                                            break;
                                        default:
                                            tagValue = "Auto";
                                            break;
                                    }
                                    break;
                                case ExifTags.Make:
                                    // The replacements are case-sensitive and only touch these
                                    // exact spellings.
                                    tagValue = tagValue.ToString().Replace("OLYMPUS IMAGING CORP.", "Olympus");
                                    tagValue = tagValue.ToString().Replace("SONY", "Sony");
                                    break;
                                case ExifTags.LensMake:
                                    var cultInfo = new CultureInfo("en-US", false).TextInfo;
                                    // ToTitleCase leaves words that are entirely upper case
                                    // unchanged, so only mixed or lower-case text such as "sigma
                                    // corp" becomes "Sigma Corp".
                                    tagValue = cultInfo.ToTitleCase(tagValue.ToString());
                                    break;

                                case ExifTags.LensModel:
                                    tagValue = tagValue.ToString().Replace("OLYMPUS", "Olympus");
                                    tagValue = tagValue.ToString().Replace("LUMIX", "Lumix");
                                    tagValue = tagValue.ToString().Replace("VARIO", "Vario");
                                    tagValue = tagValue.ToString().Replace("TAMRON", "Tamron");
                                    break;
                                case ExifTags.Model:
                                    break;
                                
                            }

                            if (tagID == 37500)
                            {
                                // The value for this tag is cast to a byte array and passed to the
                                // reader; the cast throws for any other type.
                                byte[] notebyte = (byte[]) tagValue;
                                reader.GetMakerNotes(notebyte);

                            }

                            // The stored value is the rendered string, not the raw value; the
                            // returned line only drives the enumeration.
                            metadata.Tags.Add(tagID, RenderTag(tagValue));
                            return string.Format("{0}: {1}", Enum.GetName(typeof(ExifTags), tagID), RenderTag(tagValue));
                        }
                        return null;
                    });
                // ToArray forces the lazy query, and without it the lambda never runs and Tags
                // stays empty; the resulting array itself is discarded.
                z.Where(x => x != null).ToArray();
            }

            string _pl;
            // If tag 34855 holds 65535, it is replaced by the value of tag 34866 when that is
            // present, otherwise by that of tag 4124; Convert.ToUInt16 throws if the stored string
            // is not a number in its range.
            metadata.Tags.TryGetValue(34855, out _pl);
            if (!string.IsNullOrEmpty(_pl))
                if (Convert.ToUInt16(_pl) == 65535)
                {
                    // _next stops the second lookup from overwriting the first; TryGetValue also
                    // resets _pl to null on a miss, so each test sees only its own tag.
                    bool _next = false;
                    metadata.Tags.TryGetValue(34866, out _pl);
                    if (!string.IsNullOrEmpty(_pl) && !_next)
                    {
                        metadata.Tags[34855] = _pl;
                        _next = true;
                    }
                    metadata.Tags.TryGetValue(4124, out _pl);
                    if (!string.IsNullOrEmpty(_pl) && !_next)
                    {
                        metadata.Tags[34855] = _pl;
                        _next = true;
                    }
                }

            return metadata;
        }


        public Image Thumbnail
        {
            get { return thumbnail; }
            set { thumbnail = value; }
        }

        public string ImgPath
        {
            get { return filePath; }
            set { filePath = value; }
        }

        public string ImgName
        {
            get { return fileName; }
            set { fileName = value; }
        }

        public string ImgUrl
        {
            get { return fileUrl; }
            set { fileUrl = value; }
        }

        public Exif ImgExif
        {
            get { return fileExif; }
            set { fileExif = value; }
        }

        /// <summary>
        /// Stays 0 for web pictures; the uploaders sum it only for pictures without a URL.
        /// </summary>
        public long FileLength
        {
            get { return _fileLength; }
            set { _fileLength = value; }
        }

    }
}
