/*
 * Drives the frame-rate conversion of a whole project. It sets the rate as the ratio of the target
 * rate to 25 and calls the profile's Replace. It then builds each tractor's track items from the
 * producers and playlists that share its track id, and converts the tractors in list order.
 * Afterwards it forces Track0, maintractor and interface_tractor to span from 0 to the latest new
 * end found.
 */
using System.Collections.Generic;
using System.Linq;
using System.Xml;
namespace MovieMaker.ProjectXmlService.ExportFrameRate.ProfessionalTrack
{
    internal class TransformFrame
    {
        private ProfileXml _profileXml;
        private List<Tractor> _tractors;
        private List<Playlist> _playlists;
        private List<Producer> _producers;
        private decimal _frameRate;
        private XmlDocument _document;

        public TransformFrame(ProfileXml profileXml, List<Tractor> tractors, List<Playlist> playlists, List<Producer> producers, decimal frameRate, XmlDocument document)
        {
            _profileXml = profileXml;
            _tractors = tractors;
            _playlists = playlists;
            _producers = producers;
            _frameRate = frameRate;
            _document = document;
        }

        public void Convert()
        {
            // A frameRate of 50 gives rate 2; 30 gives 1.2.
            var rate = this._frameRate / 25m;

            _profileXml.Replace();

            var maxTime = 0;
            foreach (var tractor in _tractors)
            {
                ConvertTrackItem(tractor, rate);
                // Track0 is left out of the maximum because it is reset to span the others.
                // maintractor and interface_tractor still count, with their converted ends.
                if (tractor.NewEndTime > maxTime && tractor.Id != "Track0")
                {
                    maxTime = tractor.NewEndTime;
                }
            }

            // This runs after the loop because maxTime needs every tractor to be converted.
            var track0 = _tractors.FirstOrDefault(t => t.Id == "Track0");
            track0.SetTrack0InOut(0, maxTime);
            var maintractor = _tractors.FirstOrDefault(t => t.Id == "maintractor");
            maintractor.SetTrack0InOut(0, maxTime);
            var interfaceTractor = _tractors.FirstOrDefault(t => t.Id == "interface_tractor");
            interfaceTractor.SetTrack0InOut(0, maxTime);
        }
        private void ConvertTrackItem(Tractor track, decimal rate)
        {
            var trackId = track.Id;
            var lstProducersWithSameTrack = _producers.Where(t => t.TrackId == trackId);
            List<TrackItem> lstTrackItems = new List<TrackItem>();
            foreach (var producer in lstProducersWithSameTrack)
            {
                // Each producer pairs with the first playlist that names its id, and producers
                // with no such playlist are dropped. Item order follows _producers, which decides
                // the chaining.
                var playlist = _playlists.FirstOrDefault(p => p.Producer == producer.Id);
                if (playlist != null)
                {
                    lstTrackItems.Add(new TrackItem(producer, playlist, _document));
                }
            }

            track.TrackItems = lstTrackItems;

            track.Convert(rate);
        }
    }
}
