/*
 * Exercises ConverterFrameRate, which rescales frame positions throughout a project (profile rate,
 * producer lengths and outs, playlist entries and blanks, transitions, filters and tractors) to a
 * new rate. The tests cover a full 30 fps rescale, a looped clip rebuilt at its new length, rates
 * that leave the file alone, a missing file, and a transition that no longer lines up with any
 * clip.
 */
using System.IO;
using System.Linq;
using System.Xml;
using MovieMaker.LogFactory;
using MovieMaker.Models.JsonModels;
using Xunit;

namespace MovieMaker.ProjectXmlService.Tests
{
    public class ConverterFrameRateTests
    {
        private readonly RecordingLog _log = new RecordingLog();

        /// <summary>
        /// Only FrameRate is set on VideoContent, so these tests drive the conversion from the rate
        /// alone.
        /// </summary>
        private bool Convert(string file, string frameRate)
        {
            return FrameRateConverterFactory.CreateConverter(_log).ConverterFrameRate(file, new VideoContent { FrameRate = frameRate });
        }

        [Fact]
        public void ConverterFrameRate_RescalesProjectTo30Fps()
        {
            string file = TestFiles.Copy("professional.mlt");

            Assert.True(Convert(file, "30"));

            // Expected positions of the fixture after conversion to 30 fps. A null description
            // means the attribute is expected to be absent or empty afterwards.
            TestFiles.AssertValues(file,
                ("/mlt/profile/@frame_rate_num", "30"),
                ("/mlt/profile/@description", null),
                ("//producer[@id='producer1']/@out", "178"),
                ("//producer[@id='producer1']/property[@name='length']", "179"),
                ("//producer[@id='producer1']/property[@name='Out']", "179"),
                ("//producer[@id='producer1']/filter/@out", "179"),
                ("//playlist[@id='playlist1']/entry[1]/@out", "179"),
                ("//playlist[@id='playlist1']/entry[2]/@in", "179"),
                ("//playlist[@id='playlist1']/entry[2]/@repeat", "14"),
                ("//playlist[@id='playlist2']/blank/@length", "165"),
                ("//playlist[@id='playlist2']/entry[1]/@repeat", "15"),
                ("//playlist[@id='playlist2']/entry[2]/@out", "118"),
                ("//transition/@in", "165"),
                ("//transition/@out", "193"),
                ("//tractor[@id='Track1']/@out", "298"),
                ("//filter[@id='filter2']/@out", "58"),
                ("//filter[@id='filter3']/@in", "59"),
                ("//filter[@id='filter3']/@out", "388"),
                ("//filter[@id='filter4']/@in", "389"),
                ("//filter[@id='filter4']/@out", "448"),
                ("//tractor[@id='AudioTrack0']/@out", "448"),
                ("//playlist[@id='playlist0']/entry/@out", "448"),
                ("//tractor[@id='Track0']/@out", "448"),
                ("//tractor[@id='maintractor']/@out", "448"),
                ("//tractor[@id='interface_tractor']/@out", "448"));
        }

        [Fact]
        public void ConverterFrameRate_LoopedClip_RebuildsEntriesAtNewLength()
        {
            string file = TestFiles.Copy("professional.mlt");

            Assert.True(Convert(file, "30"));

            XmlNodeList entries = TestFiles.Load(file).SelectNodes("//playlist[@id='playlist4']/entry");
            // The looped clip is rebuilt as three whole repeats of 0-58 plus a short 0-1 remainder
            // at the new rate.
            Assert.Equal(new[] { "0-58", "0-58", "0-58", "0-1" },
                entries.Cast<XmlNode>().Select(e => e.Attributes["in"].Value + "-" + e.Attributes["out"].Value));
        }

        /// <summary>
        /// Both "25" and an empty rate return true and leave the file text unchanged, so they count
        /// as success with no rewrite.
        /// </summary>
        [Theory]
        [InlineData("25")]
        [InlineData("")]
        public void ConverterFrameRate_25OrNoRate_LeavesFile(string frameRate)
        {
            string file = TestFiles.Copy("professional.mlt");
            string before = File.ReadAllText(file);

            Assert.True(Convert(file, frameRate));

            Assert.Equal(before, File.ReadAllText(file));
        }

        [Fact]
        public void ConverterFrameRate_MissingFile_ReturnsFalse()
        {
            // A path that doesn't exist yields false rather than an exception.
            Assert.False(Convert(Path.Combine(Path.GetTempPath(), "missing.mlt"), "30"));
        }

        [Fact]
        public void ConverterFrameRate_TransitionMatchingNoClip_ReturnsFalseAndLogs()
        {
            // Moving the transition's in point from 137 to 100 leaves it matching no clip, which
            // must fail the whole conversion.
            string file = TestFiles.Copy("professional.mlt", "<transition id=\"transition0\" in=\"137\"", "<transition id=\"transition0\" in=\"100\"");
            string before = File.ReadAllText(file);

            Assert.False(Convert(file, "30"));

            // The unchanged text shows nothing is written when conversion fails partway through.
            // The error entry must name the transition by its id in brackets.
            Assert.Equal(before, File.ReadAllText(file));
            Assert.Contains(_log.Entries, e => e.LogType == LogType.ERROR && e.Message.Contains("[transition0]"));
        }
    }
}
