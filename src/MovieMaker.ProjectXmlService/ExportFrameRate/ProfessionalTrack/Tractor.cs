/*
 * Models one tractor node: it reads the id and in/out, groups tractor-level filters by Level and
 * wraps transitions, then converts them after its track items. Convert walks the items in list
 * order so each can chain to the one before, and derives the tractor's new length from the last
 * item. It then writes the tractor's own in/out, and only after that converts filters and
 * transitions, which read those new values. Track0, maintractor and interface_tractor later get
 * fixed in/out from SetTrack0InOut.
 */
using MovieMaker.LogFactory.ITF;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
namespace MovieMaker.ProjectXmlService.ExportFrameRate.ProfessionalTrack
{
    /// <summary>
    /// Tractor轨道
    /// </summary>
    internal class Tractor
    {
        private XmlNode _xmlNode;

        //对应的Track信息
        private List<TrackItem> _trackItems;
        //Tractor级的Filter
        private Dictionary<int, List<TrackFilter>> _dicFilters = new Dictionary<int, List<TrackFilter>>();
        //对应的producer
        private List<string> _lstProducer;
        //所有转场
        private List<Transition> _lstTransitions;

        private ILog _logger;

        public string Id { get; private set; }
        /// <summary>
        /// Audio tractors are recognized only by an id that starts with AudioTrack. This switches
        /// filter conversion to snapping onto clip bounds.
        /// </summary>
        public bool IsAudio { get { return Id.StartsWith("AudioTrack"); } }
        public int BeginTime { get; private set; }
        public int EndTime { get; private set; }
        public int Duration { get; private set; }

        public int NewBeginTime { get; private set; }
        public int NewEndTime { get; private set; }
        public int NewDuration { get; private set; }

        public List<TrackItem> TrackItems { set { _trackItems = value; } get { return _trackItems; } }

        public Tractor(XmlNode node, ILog logger)
        {
            _xmlNode = node;
            _logger = logger;
            Analysis();
        }

        private void Analysis()
        {
            FindBasicInfo();
            FindProducer();
            FindFilters();
            FindTransition();
        }

        private void FindBasicInfo() 
        {
            //属性
            Id = _xmlNode.Attributes["id"].Value;
            
            if (_xmlNode.Attributes["in"] != null && int.TryParse(_xmlNode.Attributes["in"].Value, out int value))
            {
                this.BeginTime = value;
            }
            if (_xmlNode.Attributes["out"] != null && int.TryParse(_xmlNode.Attributes["out"].Value, out value))
            {
                this.EndTime = value;
            }
            
            // A missing in or out counts as 0; in 0 and out 749 give Duration 749.
            Duration = EndTime - BeginTime;
        }

        private void FindProducer()
        {
            _lstProducer = new List<string>();

            // maintractor gets no producer list and, further down, no transitions.
            if (Id == "maintractor")
            {
                return;
            }

            for (int i = 0; i < _xmlNode.ChildNodes.Count; i++)
            {
                var node = _xmlNode.ChildNodes[i];
                if (node.Name == "track")
                {
                    if (node.Attributes["producer"] != null)
                    {
                        var producerId = node.Attributes["producer"].Value;
                        _lstProducer.Add(producerId);
                    }
                }
            }
        }

        private void FindFilters()
        {
            for (int i = 0; i < _xmlNode.ChildNodes.Count; i++)
            {
                var node = _xmlNode.ChildNodes[i];
                if (node.Name == "filter")
                {
                    // Filters with no Level property, or one that does not parse, go into level 0.
                    // Chaining between adjacent filters happens only within one level.
                    var level = GetFilterXmlLevel(node);
                    if (!(_dicFilters.TryGetValue(level, out List<TrackFilter> filters)))
                    {
                        filters = new List<TrackFilter>();
                        _dicFilters.Add(level, filters);
                    }
                    var filter = new TrackFilter(node);
                    filters.Add(filter);
                }
            }
        }

        private int GetFilterXmlLevel(XmlNode node)
        {
            int level = 0;
            foreach (XmlNode child in node.ChildNodes)
            {
                var attribute = child.Attributes["name"];
                if (attribute != null && attribute.Value == "Level")
                {
                    // TryParse leaves level at 0 when parsing fails.
                    int.TryParse(child.InnerText, out level);
                    break;
                }
            }

            return level;
        }

        private void FindTransition()
        {
            _lstTransitions = new List<Transition>();

            if (Id == "maintractor")
            {
                return;
            }

            for (int i = 0; i < _xmlNode.ChildNodes.Count; i++)
            {
                var node = _xmlNode.ChildNodes[i];
                if (node.Name == "transition")
                {
                    _lstTransitions.Add(new Transition(node, _logger));
                }
            }
        }

        /// <summary>
        /// TrackItems must be assigned before this is called; TransformFrame.ConvertTrackItem does
        /// so.
        /// </summary>
        public void Convert(decimal rate)
        {
            TrackItem upItem = null;
            // cumulativeError starts at 0 for each tractor and is threaded through every item's
            // producer conversion.
            var cumulativeError = 0M;


            if (TrackItems.Count > 0)
            {
                for (int i = 0; i < TrackItems.Count; i++)
                {
                    var item = TrackItems[i];
                    var isLast = i == TrackItems.Count - 1;
                    item.Convert(upItem, rate, isLast, ref cumulativeError);

                    upItem = item;
                    // NewDuration ends up as the last item's NewEndTime, which is the track's
                    // absolute new end, not a sum of lengths; a last item ending at 1499 gives
                    // 1499.
                    NewDuration = item.NewEndTime;
                }
            }
            else
            {
                // With no items, the tractor's own Duration is rescaled instead.
                NewDuration = CalcHelper.CalcRateValue(Duration, rate, out _);
            }

            // Order matters: ConvertTractor needs NewDuration, and filters and transitions read
            // NewEndTime and the items' new values.
            ConvertTractor(rate);
            ConvertTrackFilter(rate);
            ConvertTransition(rate);
        }

        private void ConvertTractor(decimal rate)
        {           
            NewBeginTime = CalcHelper.CalcRateValue(BeginTime, rate, out _);
            // A begin rescaled to 0 and a NewDuration of 1499 give a NewEndTime of 1499.
            NewEndTime = NewBeginTime + NewDuration;

            if (_xmlNode.Attributes["in"] != null)
            {
                _xmlNode.Attributes["in"].Value = NewBeginTime.ToString();
            }
            if (_xmlNode.Attributes["out"] != null)
            {
                _xmlNode.Attributes["out"].Value = NewEndTime.ToString();
            }
        }

        private void ConvertTrackFilter(decimal rate)
        {
            foreach (var item in _dicFilters)
            {
                // Sorting by BeginTime makes upFilter the previous filter in time; upFilter resets
                // to null for each level.
                var filters = item.Value.OrderBy(f => f.BeginTime).ToList();
                TrackFilter upFilter = null;
                foreach (var filter in filters)
                {
                    filter.Convert(this, upFilter, IsAudio, rate);
                    upFilter = filter;
                }
            }
        }

        private void ConvertTransition(decimal rate)
        {
            foreach (var item in _lstTransitions)
            {
                item.Convert(this, rate);
            }
        }

        /// <summary>
        /// 设置Track0、maintractor、interface_tractor的In/Out
        /// </summary>
        public void SetTrack0InOut(int inVal, int outVal)
        {
            // Tractors with any other id ignore the call.
            if (Id == "Track0" || Id == "maintractor" || Id == "interface_tractor")
            {
                NewBeginTime = inVal;
                NewEndTime = outVal;
                if (_xmlNode.Attributes["in"] != null)
                {
                    _xmlNode.Attributes["in"].Value = NewBeginTime.ToString();
                }
                if (_xmlNode.Attributes["out"] != null)
                {
                    _xmlNode.Attributes["out"].Value = NewEndTime.ToString();
                }
                
                // Only the first track item is updated; an empty item list is skipped.
                _trackItems.FirstOrDefault()?.SetTrack0InOut(inVal, outVal);
            }
        }
    }
}
