/*
 * Rescales the in/out of a filter attached directly to a tractor and writes them back into its XML
 * node. It works from the tractor's already converted track items and NewEndTime. Tractor calls
 * Convert for each filter of one level in BeginTime order, passing the previous filter, so
 * adjacent filters stay adjacent after conversion.
 */
using System.Linq;
using System.Xml;
namespace MovieMaker.ProjectXmlService.ExportFrameRate.ProfessionalTrack
{
    /// <summary>
    /// TractorTrack级的Filter 属性
    /// </summary>
    internal class TrackFilter
    {
        private XmlNode _xmlNode;
        public string Id { get; private set; }
        public int BeginTime { get; private set; }
        public int EndTime { get; private set; }
        public int NewBeginTime { get; private set; }
        public int NewEndTime { get; private set; }

        public TrackFilter(XmlNode node)
        {
            _xmlNode = node;
            Analysis();
        }

        private void Analysis()
        {
            FindBasicInfo();
        }
        private void FindBasicInfo()
        {
            Id = _xmlNode.Attributes["id"].Value;
            // A missing or unparsable in or out leaves BeginTime or EndTime at 0.
            if (_xmlNode.Attributes["in"] != null && int.TryParse(_xmlNode.Attributes["in"].Value, out int value))
            {
                BeginTime = value;
            }
            if (_xmlNode.Attributes["out"] != null && int.TryParse(_xmlNode.Attributes["out"].Value, out value))
            {
                EndTime = value;
            }
        }
        /// <summary>
        /// Requires tractor.TrackItems to be converted and tractor.NewEndTime to be set;
        /// Tractor.Convert does both before calling here.
        /// </summary>
        public void Convert(Tractor tractor, TrackFilter upFilter, bool isAudio, decimal rate)
        {
            TrackItem trackItem;
            if (isAudio)
            {
                // For audio, a bound that matches the old begin or end of a track item takes that
                // item's new value exactly, so the filter stays aligned with the clip. The first
                // matching item wins.
                trackItem = tractor.TrackItems.FirstOrDefault(t => t.BeginTime == BeginTime);
                if (trackItem != null)
                {
                    NewBeginTime = trackItem.NewBeginTime;
                }
                else
                {
                    NewBeginTime = CalcHelper.CalcRateValue(BeginTime, rate, out _);
                }
                trackItem = tractor.TrackItems.FirstOrDefault(t => t.EndTime == EndTime);
                if (trackItem != null)
                {
                    NewEndTime = trackItem.NewEndTime;
                }
                else
                {
                    // Only a recomputed end is capped at the tractor's new end; an end copied from
                    // a track item is not capped.
                    NewEndTime = CalcHelper.CalcRateValue(EndTime, rate, out _);
                    if (NewEndTime > tractor.NewEndTime)
                    {
                        NewEndTime = tractor.NewEndTime;
                    }
                }

                // When the previous filter ended one frame before this one began (up end 199, this
                // begin 200), the new begin becomes upFilter.NewEndTime + 1, overriding the value
                // set above.
                if (upFilter != null && upFilter.EndTime + 1 == BeginTime)
                {
                    NewBeginTime = upFilter.NewEndTime + 1;
                }
            }
            else
            {
                // Non-audio filters are always recomputed from rate, with the same end cap and
                // chaining as audio.
                NewBeginTime = CalcHelper.CalcRateValue(BeginTime, rate, out _);
                NewEndTime = CalcHelper.CalcRateValue(EndTime, rate, out _);
                if (NewEndTime > tractor.NewEndTime)
                {
                    NewEndTime = tractor.NewEndTime;
                }

                if (upFilter != null && upFilter.EndTime + 1 == BeginTime)
                {
                    NewBeginTime = upFilter.NewEndTime + 1;
                }
            }

            if (_xmlNode.Attributes["in"] != null)
            {
                _xmlNode.Attributes["in"].Value = NewBeginTime.ToString();
            }
            if (_xmlNode.Attributes["out"] != null)
            {
                _xmlNode.Attributes["out"].Value = NewEndTime.ToString();
            }
        }
    }
}
