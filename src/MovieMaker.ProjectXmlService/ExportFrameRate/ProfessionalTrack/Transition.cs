/*
 * Rescales a transition between two clips of a tractor, using the converted values of those clips,
 * and writes the result back into its XML node. Tractor.Convert calls it last, after the track
 * items, so their new blank lengths and repeat values are available.
 */
using MovieMaker.LogFactory;
using MovieMaker.LogFactory.ITF;
using System;
using System.Linq;
using System.Xml;
namespace MovieMaker.ProjectXmlService.ExportFrameRate.ProfessionalTrack
{
    /// <summary>
    /// 轨道转场
    /// </summary>
    internal class Transition
    {
        private XmlNode _xmlNode;
        private ILog _logger;

        public string Id { get; private set; }
        public int BeginTime { get; private set; }
        public int EndTime { get; private set; }

        public int NewBeginTime { get; private set; }
        public int NewEndTime { get; private set; }

        public Transition(XmlNode node,ILog logger)
        {
            _xmlNode = node;
            _logger = logger;
            Analysis();
        }

        private void Analysis()
        {
            FindBasicInfo();
        }
        private void FindBasicInfo()
        {
            Id = _xmlNode.Attributes["id"].Value;
            if (_xmlNode.Attributes["in"] != null && int.TryParse(_xmlNode.Attributes["in"].Value, out int value))
            {
                this.BeginTime = value;
            }
            if (_xmlNode.Attributes["out"] != null && int.TryParse(_xmlNode.Attributes["out"].Value, out value))
            {
                this.EndTime = value;
            }
        }

        public void Convert(Tractor tractor,decimal rate)
        {
            try
            {
                // The transition's old begin must equal some item's BlankLength. itemA is the item
                // that ends one frame before itemB starts.
                var itemB = tractor.TrackItems.FirstOrDefault(t => t.BlankLength == BeginTime);
                var itemA = tractor.TrackItems.FirstOrDefault(t => t.EndTime + 1 == itemB.BeginTime);
                NewBeginTime = itemB.NewBlankLength;
                // With itemB NewBlankLength 40, itemA NewRepeatOut 10 and itemB NewRepeatIn 12,
                // the begin is 40 and the end is 40 + 10 + 12 - 1 = 61.
                NewEndTime = (NewBeginTime + itemA.Playlist.NewRepeatOut) + itemB.Playlist.NewRepeatIn -1;
            
                if (_xmlNode.Attributes["in"] != null)
                {
                    _xmlNode.Attributes["in"].Value = NewBeginTime.ToString();
                }
                if (_xmlNode.Attributes["out"] != null)
                {
                    _xmlNode.Attributes["out"].Value = NewEndTime.ToString();
                }
            }
            catch (Exception ex)
            {
                // Any failure, such as no matching item, is logged with the transition id and then
                // thrown on.
                _logger?.Log(LogType.ERROR,$"FrameRateTransform Transition:[{Id}] Convert Error:{ex.Message}", null);
                throw ex;
            }
        }
    }
}
