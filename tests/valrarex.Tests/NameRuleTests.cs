/*
 * Checks the three ServeCloud lookups that turn an item's type and extension into an icon path, an
 * upload kind and the open actions, with cases around letter case and unknown or empty extensions.
 */
using valrarex.Serves;
using Xunit;

namespace valrarex.Tests
{
    /// <summary>
    /// The kind and icon of each item in the lists and the transfer queue.
    /// </summary>
    public class NameRuleTests
    {
        private const string Icons = "pack://application:,,,/valrarex;component/Resources/";

        [Fact]
        public void IconFollowsTheFolderTypeOrTheLowerCaseExtension()
        {
            // A folder gets the folder icon whatever extension it carries, so "pdf" here has no
            // effect.
            Assert.Equal(Icons + "Main文件夹.png", ServeCloud.Get_Image("folder", "pdf"));
            // Upper-case "PDF" still maps to pdf.png, so the icon lookup ignores letter case.
            Assert.Equal(Icons + "pdf.png", ServeCloud.Get_Image("file", "PDF"));
            // An unknown extension and an empty one both fall back to unknow.png.
            Assert.Equal(Icons + "unknow.png", ServeCloud.Get_Image("file", "xyz"));
            Assert.Equal(Icons + "unknow.png", ServeCloud.Get_Image("file", ""));
        }

        /// <summary>
        /// The last row pins that "JPG" in upper case gets "other".
        /// </summary>
        [Theory]
        [InlineData("folder", "docx", "folder")]
        [InlineData("file", "docx", "document")]
        [InlineData("file", "png", "image")]
        [InlineData("file", "mp3", "music")]
        [InlineData("file", "avi", "video")]
        [InlineData("file", "JPG", "other")]
        public void UploadKindComesFromTheExtension(string type, string ext, string kind)
        {
            Assert.Equal(kind, ServeCloud.Get_Type(type, ext));
        }

        [Fact]
        public void OpenActionsComeFromTheExtension()
        {
            // The result is three slash-separated slots for read, edit and play, with an empty
            // slot for an action not offered; upper-case "DOCX" still matches.
            Assert.Equal(new[] { "read", "edit", "" }, ServeCloud.ReadOrEditOrPlay("DOCX").Split('/'));
            Assert.Contains("play", ServeCloud.ReadOrEditOrPlay("mp4").Split('/'));
            // An extension with no actions still yields three empty slots, so splitting on '/'
            // gives three parts.
            Assert.Equal(new[] { "", "", "" }, ServeCloud.ReadOrEditOrPlay("zip").Split('/'));
        }
    }
}
