/*
 * Groups the audio clips of one track and retimes them together with their tractor. Replace
 * converts every clip first, because the tractor needs each clip's new end time. The latest of
 * those end times, or 0 for a track with no clips, becomes the tractor's new out value.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace MovieMaker.ProjectXmlService.ExportFrameRate
{
    internal class AudioTrack
    {
        private double _rate;
        private string _trackId;

        private List<AudioProducerPlaylist> _lstProducerPlaylist;
        private AudioTractorXml _tractorXml;

        public AudioTrack(string trackId)
        {
            _trackId = trackId;
            _lstProducerPlaylist = new List<AudioProducerPlaylist>();
        }

        public string TrackId
        {
            get { return _trackId; }
        }

        public void Add(AudioProducerPlaylist producerPlaylist)
        {
            _lstProducerPlaylist.Add(producerPlaylist);
        }

        /// <summary>
        /// A later call replaces the stored tractor. Without a tractor, Replace only retimes the
        /// clips.
        /// </summary>
        public void AddTractor(AudioTractorXml tractorXml)
        {
            _tractorXml = tractorXml;
        }

        public void Replace(List<MainTrackProducerPlaylist> mainPlaylist, double rate)
        {
            _rate = rate;
            for (int i = 0; i < _lstProducerPlaylist.Count; i++)
            {
                _lstProducerPlaylist[i].Replace(mainPlaylist, _rate);
            }

            int iTotalTime = _lstProducerPlaylist.Count == 0?0:_lstProducerPlaylist.Max(t => t.NewEndTime);
            if (_tractorXml != null)
            {
                _tractorXml.Replace(_lstProducerPlaylist, iTotalTime, _rate);
            }
        }
    }
}
