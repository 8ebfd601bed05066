/*
 * Converts one audio clip's frame positions to a new frame rate by rewriting its playlist and
 * producer XML nodes in place. ReplacePlaylist runs first: it reads the leading blank and the
 * entry's original in/out and computes the new values. ReplaceProducer and ReplaceFilter then
 * compare node values against those originals, copying the computed new value on an exact match
 * and scaling by the rate otherwise. The original and new begin/end times are kept so that
 * AudioTractorXml can match and retime tractor-level filters, and AudioTrack can take the latest
 * new end time as the track length.
 */
using System;
using System.Collections.Generic;
using System.Xml;


namespace MovieMaker.ProjectXmlService.ExportFrameRate
{
    internal  class AudioProducerPlaylist
    {
        private double _rate;
        private XmlNode _producerNode;
        private XmlNode _playlistNode;

        private List<XmlNode> _filters;

        private int _in;
        private int _out;
        private int _duration;

        /// <summary>
        /// Rate-converted counterparts of the entry's in, out and length, filled by
        /// ReplacePlaylist.
        /// </summary>
        private int _newIn;
        private int _newOut;
        private int _newDuration;
        internal int In
        {
            get { return _in; }
        }

        internal int Out
        {
            get { return _out; }
        }

        internal int Duration
        {
            get { return _duration; }
        }

        internal int NewIn
        {
            get { return _newIn; }
        }

        internal int NewOut
        {
            get { return _newOut; }
        }

        internal int NewDuration
        {
            get { return _newDuration; }
        }


        /// <summary>
        /// Timeline position of the clip, before and after conversion: the begin time is the
        /// leading blank's length, and the end time is the inclusive last frame, begin + duration -
        /// 1.
        /// </summary>
        private int _beginTime;
        private int _newBeginTime;

        private int _endTime;
        private int _newEndTime;

        internal int BeginTime
        {
            get { return _beginTime; }
        }
        internal int NewBeginTime
        {
            get { return _newBeginTime; }
        }

        internal int EndTime
        {
            get { return _endTime; }
        }
        internal int NewEndTime
        {
            get { return _newEndTime; }
        }


        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="producerNode"></param>
        /// <param name="playlistNode"></param>
        public AudioProducerPlaylist(XmlNode producerNode, XmlNode playlistNode)
        {
            _producerNode = producerNode;
            _playlistNode = playlistNode;
        }

        /// <summary>
        /// Keep this order. ReplacePlaylist fills the original and new in/out values,
        /// ReplaceProducer uses them and collects the producer's filter children, and ReplaceFilter
        /// sees only the filters collected that way.
        /// </summary>
        public void Replace(List<MainTrackProducerPlaylist> mainPlaylist, double rate)
        {
            _rate = rate;
            ReplacePlaylist(mainPlaylist);
            ReplaceProducer();
            ReplaceFilter(_filters);
        }

        /// <summary>
        /// 替换producer
        /// </summary>
        private void ReplaceProducer()
        {
            XmlNode inNode = null;
            XmlNode outNode = null;
            XmlNode lengthNode = null;
            // The filter list is reset before the early return below, so a producer node that has
            // the same name as the playlist node leaves no filters to retime.
            _filters = new List<XmlNode>();

            if (_producerNode.Name == _playlistNode.Name)
            {
                return;
            }
            foreach (XmlNode child in _producerNode.ChildNodes)
            {
                string strName = "";
                if (child.Attributes["name"] != null)
                {
                    strName = child.Attributes["name"].Value;
                }

                if (strName == "length")
                {
                    lengthNode = child;
                }
                else if (strName == "In")
                {
                    inNode = child;
                }
                else if (strName == "Out")
                {
                    outNode = child;
                }
                else if (child.Name == "filter")
                {
                    _filters.Add(child);
                }
            }

            //取出节点属性
            int iIn = Int32.Parse(_producerNode.Attributes["in"].Value);
            int iOut = Int32.Parse(_producerNode.Attributes["out"].Value);
            // A producer bound that equals the entry's original bound takes the new value already
            // computed for the entry, so producer and entry stay identical. Any other bound is
            // scaled on its own.
            iIn = (iIn == _in) ? _newIn : CalcHelper.CalcValue(iIn, _rate);
            iOut = (iOut == _out) ? _newOut : CalcHelper.CalcValue(iOut, _rate);
            //替换producer节点属性
            _producerNode.Attributes["in"].Value = iIn.ToString();
            _producerNode.Attributes["out"].Value = iOut.ToString();

            // lengthNode must exist here. A length equal to the entry's original duration becomes
            // the new duration. Otherwise it is recomputed from the converted producer bounds,
            // e.g. in 0 and out 49 give 50.
            int len = Int32.Parse(lengthNode.InnerText);
            if (len == _duration)
            {
                lengthNode.InnerText = _newDuration.ToString();
            }
            else
            {
                lengthNode.InnerText = (iOut - iIn + 1).ToString();
            }
            
            if (inNode != null)
            {
                inNode.InnerText = _newIn.ToString();
            }

            if (outNode != null)
            {
                outNode.InnerText = _newOut.ToString();
            }
        }

        /// <summary>
        /// 替换playlist
        /// </summary>
        private void ReplacePlaylist(List<MainTrackProducerPlaylist> mainPlaylist)
        {
            XmlNode blankNode = null;
            XmlNode entryNode = null;

            // Only the first non-blank child is taken as the entry, and the begin time comes from
            // the blank's length attribute.
            for (int i = 0; i < _playlistNode.ChildNodes.Count; i++)
            {
                XmlNode child = _playlistNode.ChildNodes[i];

                if (child.Name == "blank")
                {
                    blankNode = child;
                    _beginTime = Int32.Parse(blankNode.Attributes["length"].Value);
                }
                else if (entryNode == null)
                {
                    entryNode = child;
                }
            }
            if (blankNode != null)
            {
                _beginTime = Int32.Parse(blankNode.Attributes["length"].Value);
            }
            if (entryNode != null)
            {
                _in = Int32.Parse(entryNode.Attributes["in"].Value);
                _out = Int32.Parse(entryNode.Attributes["out"].Value);
                // Both bounds are inclusive, so in 10 and out 59 give a duration of 50. After a
                // blank of 100, that makes an end time of 149.
                _duration = _out - _in + 1;
                _endTime = _beginTime + _duration - 1;

                _newIn = CalcHelper.CalcValue(_in, _rate);
                _newOut = CalcHelper.CalcValue(_out, _rate);
                _newDuration = _newOut - _newIn + 1;

                entryNode.Attributes["in"].Value = _newIn.ToString();
                entryNode.Attributes["out"].Value = _newOut.ToString();
            }


            // A clip at time zero keeps a new begin time of zero, the field default. If a
            // main-track clip spans the begin time, the audio keeps the same fraction of that clip
            // left before its end. Example: a clip at 100-199 (duration 100) maps to a new end of
            // 99 with a new duration of 50. Audio at 150 then gives a ratio of 0.49 and a new
            // begin of (int)(99 - 24.5) = 74. With no spanning clip, the begin time is simply
            // scaled.
            if (_beginTime != 0)
            {
                MainTrackProducerPlaylist mainTrack = mainPlaylist.Find(t => t.BeginTime <= _beginTime && t.EndTime >= _beginTime);
                if (mainTrack != null)
                {
                    double dRatio = (double)(mainTrack.EndTime - _beginTime) / mainTrack.Duration;
                    _newBeginTime = (int)(mainTrack.NewEndTime - dRatio * mainTrack.NewDuration);
                }
                else
                {
                    _newBeginTime = CalcHelper.CalcValue(_beginTime, _rate);
                }
            }
            if (entryNode != null)
            {
                // The new end follows from the new begin and the entry's new length, not from
                // scaling the old end, so the clip's span stays consistent with its converted
                // entry.
                _newEndTime = _newBeginTime + _newDuration - 1;
            }
            if (blankNode != null)
            {
                blankNode.Attributes["length"].Value = _newBeginTime.ToString();
            }
        }

        /// <summary>
        /// 替换filter
        /// </summary>
        private void ReplaceFilter(List<XmlNode> filters)
        {
            // Filter bounds that coincide with the clip's original begin or end time take the new
            // begin or end time. Any other value is scaled by the rate.
            foreach (XmlNode filter in filters)
            {
                XmlAttribute inAttribute = filter.Attributes["in"];
                if (inAttribute != null)
                {
                    int iIn = Int32.Parse(inAttribute.Value);
                    if (iIn == _beginTime)
                    {
                        filter.Attributes["in"].Value = _newBeginTime.ToString();
                    }
                    else
                    {
                        filter.Attributes["in"].Value = CalcHelper.CalcValue(iIn, _rate).ToString();
                    }
                }
                XmlAttribute outAttribute= filter.Attributes["out"];
                if (outAttribute != null)
                {
                    int iOut = Int32.Parse(outAttribute.Value);
                    if (iOut == _endTime)
                    {
                        filter.Attributes["out"].Value = _newEndTime.ToString();
                    }
                    else
                    {
                        filter.Attributes["out"].Value = CalcHelper.CalcValue(iOut, _rate).ToString();
                    }
                }
            }
        }
    }
}
