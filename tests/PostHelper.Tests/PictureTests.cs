/*
 * Checks what PictureFile, TemplateReader and ExifMDReader make of small JPEG files in the Data
 * folder beside the test assembly. PictureFile is loaded from local paths and from URLs served by
 * python's http.server, and its formatted tags, thumbnail, length and failure state are compared.
 * Two pictures given URLs then go through TemplateReader, first with the built-in templates and
 * then with a Templates folder written beside the program. ExifMDReader's summaries are compared
 * as joined text, and a copy of one file with one entry retagged checks the aperture conversion.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using ExifLib;
using ExifMetaData;
using PostHelper;
using Xunit;

namespace PostHelper.Tests
{
    // Data/exif-ii.jpg (little-endian) and exif-mm.jpg (big-endian, with a LensModel) were written by
    // exiftool: Make "OLYMPUS IMAGING CORP.", Model E-M5, ExposureTime 1/250, FNumber 5.6, FocalLength 50,
    // ExposureCompensation +5/3, ExposureProgram 3, ISO 200, an Olympus MakerNote (FirmwareVersion "1.0")
    // and a 16x12 thumbnail in a 64x48 picture. Data/noexif.jpg is the 64x48 picture alone.
    public class PictureTests
    {
        /// <summary>
        /// Data("") gives the Data folder itself, which the link test serves over HTTP.
        /// </summary>
        static string Data(string name) => Path.Combine(Path.GetDirectoryName(typeof(PictureTests).Assembly.Location), "Data", name);

        /// <summary>
        /// Tags is keyed by the numeric tag id, so the enum value is cast to ushort.
        /// </summary>
        static string Tag(PictureFile picture, ExifTags tag) => picture.ImgExif.Tags[(ushort)tag];

        static string Html(params PictureFile[] pictures)
        {
            // The template puts "f/" before FNumber, then the LensModel or "no lens" when it is
            // empty. The expected HTML below shows the cut after the first picture, the number 1
            // before the second, and "<old/>" just before the footer.
            var reader = new TemplateReader("f/${FNumber} $iif{$isempty{${LensModel}},no lens,${LensModel}}", 1, true, "<old/>");
            // Loads the templates GetBodyHtml fills in: the Templates folder when it exists, the
            // built-in ones when not.
            reader.getTemplates();
            return reader.GetBodyHtml(pictures.ToList());
        }

        [Fact]
        public void PicturesGiveFormattedTagsThumbnailAndPostHtml()
        {
            var pictures = new[] { new PictureFile(Data("exif-ii.jpg")), new PictureFile(Data("exif-mm.jpg")) };
            foreach (var picture in pictures)
            {
                // The Make stored as "OLYMPUS IMAGING CORP." comes back as "Olympus". The rows
                // below likewise check formatting, such as ExposureCompensation 5/3 as "+1 2/3"
                // and ExposureProgram 3 as "Aperture priority".
                Assert.Equal("Olympus", Tag(picture, ExifTags.Make));
                Assert.Equal("E-M5", Tag(picture, ExifTags.Model));
                Assert.Equal("1/250", Tag(picture, ExifTags.ExposureTime));
                Assert.Equal("5.6", Tag(picture, ExifTags.FNumber));
                Assert.Equal("50", Tag(picture, ExifTags.FocalLength));
                Assert.Equal("+1 2/3", Tag(picture, ExifTags.ExposureBiasValue));
                Assert.Equal("Aperture priority", Tag(picture, ExifTags.ExposureProgram));
                Assert.Equal("200", Tag(picture, ExifTags.ISOSpeedRatings));
                // 16×12 is the embedded thumbnail's size. The file without one gives the whole
                // 64×48 picture instead.
                Assert.Equal(new Size(16, 12), picture.Thumbnail.Size);
                Assert.Equal(new FileInfo(picture.ImgPath).Length, picture.FileLength);
            }
            // Only the big-endian file has a LensModel, so the first picture exercises the
            // template's "no lens" branch.
            Assert.False(pictures[0].ImgExif.Tags.ContainsKey((ushort)ExifTags.LensModel));
            Assert.Equal("Olympus M.12-40mm F2.8", Tag(pictures[1], ExifTags.LensModel));
            pictures[0].ImgUrl = "http://pics.example/a.jpg";
            pictures[1].ImgUrl = "http://pics.example/b.jpg";

            // Without a Templates folder beside the program the built-in templates are used
            string templates = Path.Combine(Application.StartupPath, "Templates");
            // The default-template checks below hold only while this folder is absent.
            Assert.False(Directory.Exists(templates));
            string html = Html(pictures);
            Assert.StartsWith("</br></br></br>" + Environment.NewLine + "<img src=\"http://pics.example/a.jpg\" style=\"border:thin solid black;\"", html);
            Assert.Contains("<span style=\"font-size: xx-small;\">f/5.6 no lens</span></br>", html);
            Assert.Contains("<lj-cut text=\"Посмотреть ещё\"><!--more-->", html);
            Assert.Contains("</br></br></br>1.</br>" + Environment.NewLine + "<img src=\"http://pics.example/b.jpg\"", html);
            Assert.Contains("<span style=\"font-size: xx-small;\">f/5.6 Olympus M.12-40mm F2.8</span></br>", html);
            Assert.Contains("</br><old/><lj-repost button=", html);

            Directory.CreateDirectory(templates);
            try
            {
                File.WriteAllText(Path.Combine(templates, "body.txt"), "<img ${img_url}>");
                File.WriteAllText(Path.Combine(templates, "header.txt"), "<cut ${cut_nImg}>");
                File.WriteAllText(Path.Combine(templates, "footer.txt"), "<footer>");
                File.WriteAllText(Path.Combine(templates, "number.txt"), "#${img_number}");
                // Each caption follows its body on a new line and still comes from the reader's
                // own template, which the files written here don't replace.
                string span = Environment.NewLine + "<span style=\"font-size: xx-small;\">f/5.6 ";
                // The header template lands after the first picture with cut_nImg = 1, and the
                // number template lands before the second. The footer follows "<old/>", and the
                // generated-with link comes last.
                Assert.Equal("</br></br></br><img http://pics.example/a.jpg>" + span + "no lens</span></br><cut 1></br>"
                    + "</br></br></br>#1</br><img http://pics.example/b.jpg>" + span + "Olympus M.12-40mm F2.8</span></br>"
                    + "</br><old/><footer></br>Generated with <a href=\"http://author-blog.example/posthelper/\" target=\"_blank\">PostHelper</a>",
                    Html(pictures));
            }
            finally
            {
                Directory.Delete(templates, true);
                // Reads the templates again with the folder gone, so code run after this test gets
                // the built-in set back.
                new TemplateReader().getTemplates();
            }
        }

        [Fact]
        public void LinkedPicturesAreDownloadedAndABrokenLinkFails()
        {
            int port = ServerProcess.FreePort();
            // Serves the Data folder on loopback. ServerProcess returns only once the port accepts
            // connections.
            using (new ServerProcess("python3", $"-m http.server {port} --bind 127.0.0.1 --directory \"{Data("")}\"", port))
            {
                // ImgName is taken from the URL path, so the "?size=big" query is not part of it.
                var picture = new PictureFile($"http://127.0.0.1:{port}/exif-mm.jpg?size=big");
                Assert.False(picture.Failed);
                Assert.Equal("exif-mm.jpg", picture.ImgName);
                Assert.Equal("1/250", Tag(picture, ExifTags.ExposureTime));
                Assert.Equal("Olympus M.12-40mm F2.8", Tag(picture, ExifTags.LensModel));
                Assert.Equal(new Size(16, 12), picture.Thumbnail.Size);

                var plain = new PictureFile($"http://127.0.0.1:{port}/noexif.jpg");
                Assert.False(plain.Failed);
                Assert.Empty(plain.ImgExif.Tags);
                Assert.Equal(new Size(64, 48), plain.Thumbnail.Size);

                // A 404 does not throw from the constructor. It sets Failed and Message, and
                // leaves no tags and no thumbnail.
                var broken = new PictureFile($"http://127.0.0.1:{port}/missing.jpg");
                Assert.True(broken.Failed);
                Assert.Contains("404", broken.Message);
                Assert.Empty(broken.ImgExif.Tags);
                Assert.Null(broken.Thumbnail);
            }
        }

        [Fact]
        public void LocalJpegWithoutExifHasNoTagsAndItselfAsThumbnail()
        {
            var picture = new PictureFile(Data("noexif.jpg"));
            Assert.Empty(picture.ImgExif.Tags);
            Assert.Equal(new Size(64, 48), picture.Thumbnail.Size);
        }

        [Fact]
        public void ExifMDReaderSummariesListCameraExposureAndFocalLength()
        {
            // Entries are joined as "Key: Value" separated by "; ", the form the expected strings
            // use.
            string Text(DictionaryEntry[] summary) => string.Join("; ", summary.Select(e => e.Key + ": " + e.Value));
            string camera = "Equipment Make: OLYMPUS IMAGING CORP.; Camera Model: E-M5; Firmware Version: 1.0; ";
            string exposure = "Focal Length: 50mm; Exposure Program: Aperture Priority AE (Av); F-Number: f/5.6; Exposure Time: 1/250 s; Exposure Compensation: +1.67 EV; ISO Speed: 200";
            foreach (var file in new[] { "exif-ii.jpg", "exif-mm.jpg" })
            {
                var reader = new ExifMDReader(Data(file));
                Assert.Equal(camera + exposure, Text(reader.GetMainSummary()));
                // GetSummary has one entry more than GetMainSummary, Color Representation, placed
                // between the camera and exposure parts.
                Assert.Equal(camera + "Color Representation: Uncalibrated; " + exposure, Text(reader.GetSummary()));
            }
            // The test assembly is not a JPEG, and the reader refuses it with an IOException.
            Assert.Throws<IOException>(() => new ExifMDReader(typeof(PictureTests).Assembly.Location));

            // Aperture is the APEX value Av given as an f-number, 2^(Av/2): here the FNumber tag (56/10) is made ApertureValue.
            byte[] jpeg = File.ReadAllBytes(Data("exif-ii.jpg"));
            // Finds the entry the comment above turns into ApertureValue by matching its tag and
            // type bytes in little-endian order.
            int at = Enumerable.Range(0, jpeg.Length - 4).First(i => jpeg[i] == 0x9D && jpeg[i + 1] == 0x82 && jpeg[i + 2] == 5 && jpeg[i + 3] == 0);
            // Only the two tag-id bytes change. The entry's 56/10 value stays where it is.
            jpeg[at] = 0x02;
            jpeg[at + 1] = 0x92;
            string apex = Path.Combine(ServerProcess.NewFolder(), "apex.jpg");
            File.WriteAllBytes(apex, jpeg);
            // 2^(5.6 / 2) = 2^2.8 ≈ 6.96.
            Assert.Equal(6.96, new ExifMDReader(apex).Aperture);
        }
    }
}
