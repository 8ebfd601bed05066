/*
 * Covers trimming audio that runs past the end of the video. CanTrimAudioToVideo reports whether
 * the audio is longer and gives the video end frame; TrimAudioToVideoLength cuts audio clips,
 * their filters and the placeholder at that frame. The compact fixture's audio tractor ends at 374
 * and the video at 249, so trimming is expected.
 */
using System.Globalization;
using System.IO;
using MovieMaker.LogFactory;
using Xunit;

namespace MovieMaker.ProjectXmlService.Tests
{
    public class TrimAudioToVideoTests
    {
        /// <summary>
        /// The audio tractor's opening tag, used as search text so that the audio end frame can be
        /// changed in a copy.
        /// </summary>
        private const string AudioTractor = "<tractor id=\"AudioTrack0\" in=\"0\" out=\"374\">";
        private readonly RecordingLog _log = new RecordingLog();

        [Fact]
        public void CanTrimAudioToVideo_AudioPastVideo_ReturnsVideoEnd()
        {
            string file = TestFiles.Copy("compact.mlt");

            Assert.True(FrameRateConverterFactory.CreateConverter(_log).CanTrimAudioToVideo(file, out int maxTime));

            Assert.Equal(249, maxTime);
            // The check is expected to remove the project file it was given.
            Assert.False(File.Exists(file));
        }

        [Fact]
        public void TrimAudioToVideoLength_CutsClipsFiltersAndPlaceholderAtVideoEnd()
        {
            string file = TestFiles.Copy("compact.mlt");

            FrameRateConverterFactory.CreateConverter(_log).TrimAudioToVideoLength(file);

            // Some producers, their playlists and track references, and filter2 are expected to be
            // gone. The remaining clips are cut so that length is Out + 1 (49 gives 50, 249 gives
            // 250), and every tractor's out becomes 249.
            TestFiles.AssertValues(file,
                ("//producer[@id='producer1']", null),
                ("//playlist[@id='playlist1']", null),
                ("//tractor[@id='Track0']/track[@producer='playlist1']", null),
                ("//tractor[@id='Track0']/@out", "249"),
                ("//producer[@id='producer2']/property[@name='Out']", "49"),
                ("//producer[@id='producer2']/property[@name='length']", "50"),
                ("//playlist[@id='playlist2']/entry/@out", "49"),
                ("//producer[@id='producer3']", null),
                ("//playlist[@id='playlist3']", null),
                ("//tractor[@id='Track1']/track[@producer='playlist3']", null),
                ("//tractor[@id='Track1']/@out", "249"),
                ("//producer[@id='producer4']/property[@name='Out']", "249"),
                ("//producer[@id='producer4']/property[@name='length']", "250"),
                ("//playlist[@id='playlist4']/entry/@out", "249"),
                ("//filter[@id='filter0']/@out", "49"),
                ("//filter[@id='filter1']/@out", "249"),
                ("//filter[@id='filter2']", null),
                ("//tractor[@id='AudioTrack0']/@out", "249"),
                ("//tractor[@id='maintractor']/@out", "249"),
                ("//tractor[@id='interface_tractor']/@out", "249"));
            Assert.Empty(_log.Entries);
        }

        [Fact]
        public void TrimAudioToVideoLength_FractionalGainUnderCommaCulture_TrimsFilters()
        {
            // Gain becomes 0.5 under French culture, where the decimal separator is a comma, so
            // filter trimming must not depend on culture-specific number parsing.
            string file = TestFiles.Copy("compact.mlt", "<property name=\"gain\">1</property>", "<property name=\"gain\">0.5</property>");
            CultureInfo culture = CultureInfo.CurrentCulture;
            CultureInfo.CurrentCulture = new CultureInfo("fr-FR");
            try
            {
                FrameRateConverterFactory.CreateConverter(_log).TrimAudioToVideoLength(file);
            }
            finally
            {
                // Restoring the culture in finally stops the change from leaking into later tests
                // on the same thread.
                CultureInfo.CurrentCulture = culture;
            }

            TestFiles.AssertValues(file,
                ("//filter[@id='filter1']/@out", "249"),
                ("//filter[@id='filter2']", null));
            Assert.Empty(_log.Entries);
        }

        [Fact]
        public void AudioEndingBeforeVideo_CannotTrimAndTrimLeavesProject()
        {
            IMltXmlConverter converter = FrameRateConverterFactory.CreateConverter(_log);
            // Ending the audio at 199, before the video end at 249, leaves nothing to trim.
            string file = TestFiles.Copy("compact.mlt", AudioTractor, AudioTractor.Replace("374", "199"));
            string before = TestFiles.Load(file).OuterXml;

            converter.TrimAudioToVideoLength(file);

            Assert.Equal(before, TestFiles.Load(file).OuterXml);
            Assert.False(converter.CanTrimAudioToVideo(file, out int maxTime));
            // The XML is unchanged, yet maxTime still reports the video end.
            Assert.Equal(249, maxTime);
        }

        [Fact]
        public void TrimAudioToVideoLength_MissingFile_LogsError()
        {
            FrameRateConverterFactory.CreateConverter(_log).TrimAudioToVideoLength(Path.Combine(Path.GetTempPath(), "missing.mlt"));

            // A missing file is reported through the log rather than thrown.
            Assert.Contains(_log.Entries, e => e.LogType == LogType.ERROR);
        }
    }
}
