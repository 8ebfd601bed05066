/*
 * Bundles one audio clip's playlist with the fade-in, fade-out and volume filters matched to it,
 * so the tractor rewrite can retime all four together. Any of the three filters may be null when
 * no match was found.
 */
namespace MovieMaker.ProjectXmlService.ExportFrameRate
{
    internal class AudioProducerAndFilter
    {
        public AudioProducerPlaylist Playlist { get; private set; }
        public AudioTractorFilter Fadein { get; private set; }

        public AudioTractorFilter Fadeout { get; private set; }

        public AudioTractorFilter Volume { get; private set; }
        public AudioProducerAndFilter(AudioProducerPlaylist playlist, AudioTractorFilter fadein, AudioTractorFilter fadeout, AudioTractorFilter volume)
        {
            Playlist = playlist;
            Fadein = fadein;
            Fadeout = fadeout;
            Volume = volume;
        }
    }
}
