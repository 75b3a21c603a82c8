/*
 * Checks two QuateVik helpers: Paths.BeautifyPath on mixed, doubled, leading and trailing
 * separators, and ImageChecks.IsValidImageFormat on files told apart only by their content.
 */
using System.IO;
using QuateVik.Images;
using QuateVik.Storages;
using Xunit;

namespace PostHelper.Tests
{
    public class QuateVikTests
    {
        [Fact]
        public void BeautifyPathJoinsMixedAndDoubledSeparators()
        {
            char s = Path.DirectorySeparatorChar;
            // Both / and \ become the platform separator, doubles collapse to one, and the
            // trailing separator is dropped.
            Assert.Equal("a" + s + "b" + s + "c", Paths.BeautifyPath(@"a//b\\c/"));
            Assert.Equal("", Paths.BeautifyPath(""));
            // A leading "//" collapses to one separator, while the UNC-style leading "\\" on the
            // next check keeps both.
            Assert.Equal(s + "photos" + s + "2016", Paths.BeautifyPath("//photos//2016"));
            Assert.Equal("" + s + s + "server" + s + "share", Paths.BeautifyPath(@"\\server\share\"));
        }

        [Fact]
        public void IsValidImageFormatReadsTheSignature()
        {
            // These temp files all end in .tmp, so only their leading bytes can tell the formats
            // apart.
            string png = Path.GetTempFileName(), jpg = Path.GetTempFileName(), txt = Path.GetTempFileName();
            File.WriteAllBytes(png, new byte[] { 137, 80, 78, 71, 13, 10, 26, 10, 0, 0, 0, 13 });
            File.WriteAllBytes(jpg, new byte[] { 255, 216, 255, 224, 0, 16, 74, 70, 73, 70, 0 });
            File.WriteAllText(txt, "just some words");
            Assert.True(ImageChecks.IsValidImageFormat(png));
            Assert.True(ImageChecks.IsValidImageFormat(jpg));
            Assert.False(ImageChecks.IsValidImageFormat(txt));
        }
    }
}
