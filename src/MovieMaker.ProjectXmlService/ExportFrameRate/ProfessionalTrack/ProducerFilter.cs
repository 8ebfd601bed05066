/*
 * Reads a producer-level filter node's id, in and out, and whether it is a volume filter. Once its
 * producer has new bounds, it recomputes the filter's in/out for the new rate and writes them back
 * into the same XML node. Convert reads the producer's InVal/OutVal and NewInVal/NewOutVal, so the
 * producer must be converted first. Any filter passed as upFilter must also be converted already,
 * so that its NewOutVal is ready.
 */
using System.Xml;
namespace MovieMaker.ProjectXmlService.ExportFrameRate.ProfessionalTrack
{
    internal class ProducerFilter
    {
        private XmlNode _xmlNode;
        public string Id { get; private set; }
        public int InVal { get; private set; }
        public int OutVal { get; private set; }
        public int Duration { get; private set; }
        public int NewInVal { get; private set; }
        public int NewOutVal { get; private set; }
        public int NewDuration { get; private set; }
        public bool IsAudio { get; private set; }
        public ProducerFilter(XmlNode node)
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
            // The id attribute is required here. A missing or non-integer in or out leaves that
            // value at 0, and Duration follows from them: in 10 and out 59 give 49.
            Id = _xmlNode.Attributes["id"].Value;
            if (_xmlNode.Attributes["in"] != null && int.TryParse(_xmlNode.Attributes["in"].Value, out int value))
            {
                this.InVal = value;
            }
            if (_xmlNode.Attributes["out"] != null && int.TryParse(_xmlNode.Attributes["out"].Value, out value))
            {
                this.OutVal = value;
            }
            // The node counts as audio when a child named mlt_service has the inner text volume.
            // The loop stops at the first match.
            foreach (XmlNode child in _xmlNode.ChildNodes)
            {
                if (child.Attributes["name"] != null && 
                    child.Attributes["name"].Value == "mlt_service" && 
                    child.InnerText == "volume")
                {
                    IsAudio = true;
                    break;
                }
            }
            Duration = OutVal - InVal;
        }

        /// <summary>
        /// Audio filters take the producer's new bound wherever their old bound equals the
        /// producer's, and otherwise recompute it from rate. A filter that starts one frame after
        /// the previous one (upFilter out 99, this in 100) then starts at upFilter.NewOutVal + 1,
        /// so no gap opens.
        /// </summary>
        public void Convert(Producer producer, ProducerFilter upFilter, bool isAudio, decimal rate)
        {
            if (isAudio)
            {
                if (producer.InVal == InVal)
                {
                    NewInVal = producer.NewInVal;
                }
                else
                {
                    NewInVal = CalcHelper.CalcRateValue(InVal, rate, out _);
                }                
                if (producer.OutVal == OutVal)
                {
                    NewOutVal = producer.NewOutVal;
                }
                else
                {
                    NewOutVal = CalcHelper.CalcRateValue(OutVal, rate, out _);
                }                

                if (upFilter != null && upFilter.OutVal + 1 == InVal)
                {
                    NewInVal = upFilter.NewOutVal + 1;
                }
            }
            else if (!(InVal == 0 && OutVal == 0))
            {
                // This branch covers other filters with a nonzero range. A filter aligned to the
                // producer's start keeps that new start plus its rescaled length, capped at the
                // producer's new end. One aligned to the end mirrors this from the end, floored at
                // the new start. A free filter has both bounds rescaled. When in and out are both
                // 0 nothing is set, so on a first call both stay 0.
                if (InVal == producer.InVal)
                {
                    NewInVal = producer.NewInVal;
                    NewOutVal = NewInVal + CalcHelper.CalcRateValue(Duration, rate, out _);
                    if (NewOutVal > producer.NewOutVal)
                    {
                        NewOutVal = producer.NewOutVal;
                    }
                }
                else if (OutVal == producer.OutVal)
                {
                    NewOutVal = producer.NewOutVal;
                    NewInVal = NewOutVal - CalcHelper.CalcRateValue(Duration, rate, out _);
                    if (NewInVal < producer.NewInVal)
                    {
                        NewInVal = producer.NewInVal;
                    }
                }
                else
                {
                    NewInVal = CalcHelper.CalcRateValue(InVal, rate, out _);
                    NewOutVal = CalcHelper.CalcRateValue(OutVal, rate, out _);
                }
            }
            NewDuration = NewOutVal - NewInVal;

            // Only attributes that already exist are rewritten; absent ones are not added.
            if (_xmlNode.Attributes["in"] != null)
            {
                _xmlNode.Attributes["in"].Value = NewInVal.ToString();
            }
            if (_xmlNode.Attributes["out"] != null)
            {
                _xmlNode.Attributes["out"].Value = NewOutVal.ToString();
            }
        }
    }
}
