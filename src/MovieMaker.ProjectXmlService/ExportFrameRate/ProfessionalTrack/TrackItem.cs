/*
 * Pairs one producer with its playlist entry and converts the clip's placement on the track. The
 * old EndTime is the playlist's begin plus the producer's duration. The new begin is rescaled or
 * chained to the preceding item, the producer supplies the new duration, and the playlist then
 * receives the new begin.
 */
using System.Xml;
namespace MovieMaker.ProjectXmlService.ExportFrameRate.ProfessionalTrack
{
    /// <summary>
    /// Tractor Track下的Playlist 的信息
    /// </summary>
    internal class TrackItem
    {
        private Producer _producer;
        private Playlist _playlist;
        private XmlDocument _document;
        
        public int BeginTime { get { return _playlist.BeginTime; } }
        public int EndTime { get { return _playlist.BeginTime + _producer.Duration; } }
        public int BlankLength { get { return _playlist.BlankLength; } }
        public int NewBlankLength { get { return _playlist.NewBlankLength; } }
        public Playlist Playlist { get { return _playlist; } }

        public int NewBeginTime { get; private set; }
        public int NewEndTime { get; private set; }
        public int NewDuration { get; private set; }

        public TrackItem(Producer producer, Playlist playlist, XmlDocument document)
        {
            _producer = producer;
            _playlist = playlist;
            _document = document;
        }

        public void Convert(TrackItem upItem, decimal rate, bool isLast, ref decimal cumulativeError)
        {
            var newStart = CalcHelper.CalcRateValue(BeginTime, rate, out _);
            // A clip that starts right after the previous one (prior end 99, this begin 100)
            // starts at the prior NewEndTime + 1, which keeps clips contiguous.
            if (upItem != null && upItem.EndTime == BeginTime - 1)
            {
                newStart = upItem.NewEndTime + 1;
            }

            // This must run before NewEndTime below, which reads the producer's NewDuration.
            // cumulativeError is shared by reference, in order, with every item of the track.
            _producer.Convert(rate, isLast, ref cumulativeError);
            NewBeginTime = newStart;
            NewEndTime = NewBeginTime + _producer.NewDuration;
            NewDuration = NewEndTime - NewBeginTime;

            _playlist.Convert(NewBeginTime, _producer, rate, _document);
        }

        /// <summary>
        /// Pushes the given in/out to both the producer and the playlist; Tractor calls this on the
        /// first item only.
        /// </summary>
        public void SetTrack0InOut(int inVal, int outVal)
        {
            _producer.SetTrack0InOut(inVal, outVal);
            _playlist.SetTrack0InOut(inVal, outVal);
        }
    }
}
