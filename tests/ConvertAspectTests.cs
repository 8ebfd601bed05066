/*
 * Checks that ConvertAspect rewrites the profile of a copied project to a target aspect ratio. It
 * uses the preset's resolution unless VideoContent supplies a width or height. A width that can't
 * be parsed stops the conversion and leaves the file untouched.
 */
using System.IO;
using MovieMaker.Models.JsonModels;
using MovieMaker.Models.Model.RatioModel;
using Xunit;

namespace MovieMaker.ProjectXmlService.Tests
{
    public class ConvertAspectTests
    {
        private readonly RecordingLog _log = new RecordingLog();
        /// <summary>
        /// A portrait 9:16 preset at 1080x1920. Its ratio fills display_aspect_num and
        /// display_aspect_den, and its resolution is the fallback size.
        /// </summary>
        private readonly AspectRatioModel _portrait = new AspectRatioModel { RatioX = 9, RatioY = 16, ResolutionWidth = 1080, ResolutionHeight = 1920 };

        [Fact]
        public void ConvertAspect_WritesPresetSizeAndAspectToProfile()
        {
            string file = TestFiles.Copy("professional.mlt");

            Assert.True(FrameRateConverterFactory.CreateConverter(_log).ConvertAspect(file, null, _portrait));

            TestFiles.AssertValues(file,
                ("/mlt/profile/@width", "1080"),
                ("/mlt/profile/@height", "1920"),
                ("/mlt/profile/@display_aspect_num", "9"),
                ("/mlt/profile/@display_aspect_den", "16"),
                ("/mlt/profile/@description", null));
        }

        /// <summary>
        /// A non-empty VideoContent dimension wins and an empty one falls back to the preset:
        /// "720","" gives 720x1920, and "","1280" gives 1080x1280.
        /// </summary>
        [Theory]
        [InlineData("720", "", "720", "1920")]
        [InlineData("", "1280", "1080", "1280")]
        public void ConvertAspect_VideoContentSizeOverPreset_EmptyKeepsPreset(string width, string height, string expectedWidth, string expectedHeight)
        {
            string file = TestFiles.Copy("professional.mlt");
            VideoContent videoContent = new VideoContent { Width = width, Height = height };

            Assert.True(FrameRateConverterFactory.CreateConverter(_log).ConvertAspect(file, videoContent, _portrait));

            TestFiles.AssertValues(file,
                ("/mlt/profile/@width", expectedWidth),
                ("/mlt/profile/@height", expectedHeight));
        }

        [Fact]
        public void ConvertAspect_UnparsableWidth_ReturnsFalseAndLeavesFile()
        {
            string file = TestFiles.Copy("professional.mlt");
            string before = File.ReadAllText(file);

            Assert.False(FrameRateConverterFactory.CreateConverter(_log).ConvertAspect(file, new VideoContent { Width = "wide" }, _portrait));

            Assert.Equal(before, File.ReadAllText(file));
            // Exactly one log entry is expected for the failed parse.
            Assert.Single(_log.Entries);
        }
    }
}
