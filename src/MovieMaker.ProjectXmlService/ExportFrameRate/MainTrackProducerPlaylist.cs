/*
 * Converts one main-track clip, made of a producer and its playlist, to a new frame rate by
 * editing both XML nodes in place. The caller passes the clip's original and new timeline begin
 * times. ReplacePlaylist reads the entry's in/out, computes the new values, applies any revise
 * function and rescales the repeat entries around the entry. ReplaceProducer and ReplaceFilter
 * then map values equal to the entry's original bounds to the new bounds and scale the rest. The
 * resulting begin, end and repeat lengths feed MainTrack's running totals and MainTractorXml's
 * transition positions.
 */
using System;
using System.Collections.Generic;
using System.Xml;

namespace MovieMaker.ProjectXmlService.ExportFrameRate
{
    internal class MainTrackProducerPlaylist
    {
        private double _rate;
        private XmlNode _producerNode;
        private XmlNode _playlistNode;

        //Producer与Playlist保持一致
        private int _beginTime;//原始的beginTime
        private int _duration;//原始的时长

        private int _in;
        private int _out;

        private int _newIn;
        private int _newOut;
        private int _newDuration;

        private int _newBeginTime;//新的开始时间

        /// <summary>
        /// Rate-converted repeat counts of the repeat entry before (A) and after (B) the main
        /// entry. Each stays 0 when that entry is absent.
        /// </summary>
        private int _repeatA = 0;
        private int _repeatB = 0;

        private string _id;

        private List<XmlNode> _filters;

        private Func<int, int, int> _funcRevise;

        internal int BeginTime
        {
            get { return _beginTime; }
        }

        internal int Duration
        {
            get { return _duration; }
        }

        internal int EndTime
        {
            // Inclusive last frame: begin 100 with duration 50 ends at 149.
            get { return _beginTime + _duration - 1; }
        }

        internal int NewBeginTime
        {
            get { return _newBeginTime; }
        }

        internal int NewDuration
        {
            get { return _newDuration; }
        }

        internal int NewEndTime
        {
            get { return _newBeginTime + _newDuration - 1; }
        }

        internal int RepeatA
        {
            get { return _repeatA; }
        }

        internal int RepeatB
        {
            get { return _repeatB; }
        }

        internal string ID
        {
            get { return _id; }
        }

        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="producerNode"></param>
        /// <param name="playlistNode"></param>
        public MainTrackProducerPlaylist(XmlNode producerNode, XmlNode playlistNode)
        {
            _producerNode = producerNode;
            _playlistNode = playlistNode;
            // The playlist node must carry an id attribute.
            _id = _playlistNode.Attributes["id"].Value;
        }

        /// <summary>
        /// 替换
        /// </summary>
        /// <param name="beginTime"></param>
        /// <param name="newBeginTime"></param>
        /// <param name="rate"></param>
        public void Replace(int beginTime, int newBeginTime, double rate)
        {
            _rate = rate;
            _beginTime = beginTime;
            _newBeginTime = newBeginTime;

            // ReplacePlaylist has to run first, because the other two steps compare against its
            // original in/out and use its new values. ReplaceFilter only retimes the filters that
            // ReplaceProducer collected.
            ReplacePlaylist();
            ReplaceProducer();
            ReplaceFilter(_filters);
        }

        /// <summary>
        /// 设置修正函数
        /// </summary>
        /// <param name="funcRevise"></param>
        public void SetReviseFunc(Func<int, int, int> funcRevise)
        {
            // When set, the function receives the new in and out and returns a replacement out. It
            // is applied after rounding and before any node is written.
            _funcRevise = funcRevise;
        }

        /// <summary>
        /// 替换producer
        /// </summary>
        private void ReplaceProducer()
        {
            XmlNode inNode = null;
            XmlNode outNode = null;
            XmlNode lengthNode = null;
            _filters = new List<XmlNode>();

            for (int i = 0; i < _producerNode.ChildNodes.Count; i++)
            {
                XmlNode child = _producerNode.ChildNodes[i];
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
            // Bounds equal to the entry's original ones take the entry's new values, including any
            // revised out, so producer and playlist agree.
            iIn = (iIn == _in) ? _newIn : CalcHelper.CalcValue(iIn, _rate);
            iOut = (iOut == _out) ? _newOut : CalcHelper.CalcValue(iOut, _rate);

            if (iOut < 0)
            {
                iOut = Int32.MaxValue - 1;//尾段黑场修正
            }
            //替换producer节点属性
            _producerNode.Attributes["in"].Value = iIn.ToString();
            _producerNode.Attributes["out"].Value = iOut.ToString();

            // A length equal to the original duration becomes the new duration. Any other length
            // is recomputed from the converted producer bounds.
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
        /// 替换filter
        /// </summary>
        private void ReplaceFilter(List<XmlNode> filters)
        {
            // Unlike audio clips, filters here are matched against the entry's original in/out,
            // not against the clip's timeline position.
            foreach (XmlNode filter in filters)
            {
                XmlAttribute inAttribute = filter.Attributes["in"];
                if (inAttribute != null)
                {
                    int iIn = Int32.Parse(inAttribute.Value);
                    if (iIn == _in)
                    {
                        filter.Attributes["in"].Value = _newIn.ToString();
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
                    if (iOut == _out)
                    {
                        filter.Attributes["out"].Value = _newOut.ToString();
                    }
                    else
                    {
                        filter.Attributes["out"].Value = CalcHelper.CalcValue(iOut, _rate).ToString();
                    }
                }
            }
        }

        /// <summary>
        /// 替换playlist
        /// </summary>
        private void ReplacePlaylist()
        {
            XmlNode blankNode = null;
            XmlNode firEntryNode = null;
            XmlNode firRepeatNode = null;
            XmlNode secRepeatNode = null;

            // Children are sorted by position. A node with a repeat attribute before the entry is
            // the leading repeat, and one after it is the trailing repeat. The first other
            // non-blank node is the entry. A later node of the same kind replaces an earlier one.
            for (int i = 0; i < _playlistNode.ChildNodes.Count; i++)
            {
                XmlNode child = _playlistNode.ChildNodes[i];

                if (child.Name == "blank")
                {
                    blankNode = child;
                }
                else if (child.Attributes["repeat"] != null)
                {
                    if (firEntryNode == null)
                    {
                        firRepeatNode = child;
                    }
                    else
                    {
                        secRepeatNode = child;
                    }
                }
                else if (firEntryNode == null)
                {
                    firEntryNode = child;
                }
            }
            if (blankNode != null)
            {
                // The blank first takes the full new begin time, and a leading repeat then takes
                // its frames out of that gap.
                blankNode.Attributes["length"].Value = _newBeginTime.ToString();
            }


            // The playlist must contain an entry without a repeat attribute.
            _in = Int32.Parse(firEntryNode.Attributes["in"].Value);
            _out = Int32.Parse(firEntryNode.Attributes["out"].Value);
            _duration = _out - _in + 1;

            _newIn = CalcHelper.CalcValue(_in, _rate);
            _newOut = CalcHelper.CalcValue(_out, _rate);
            _newDuration = _newOut - _newIn + 1;

            // Only the last clip of the main track gets a revise function, so only its out may
            // move away from the plain scaled value.
            if (_funcRevise != null)
            {
                _newOut = _funcRevise(_newIn, _newOut);
                _newDuration = _newOut - _newIn + 1;
            }

            firEntryNode.Attributes["in"].Value = _newIn.ToString();
            firEntryNode.Attributes["out"].Value = _newOut.ToString();

            //替换
            if (firRepeatNode != null)
            {
                _repeatA = Int32.Parse(firRepeatNode.Attributes["repeat"].Value);
                _repeatA = CalcHelper.CalcValue(_repeatA, _rate);
                firRepeatNode.Attributes["repeat"].Value = _repeatA.ToString();

                // A leading repeat requires the blank. Shortening the blank by the scaled repeat
                // keeps the entry at the new begin time, e.g. a new begin of 98 and a repeat of 10
                // give a blank of 88.
                int iBlankLength = Int32.Parse(blankNode.Attributes["length"].Value);
                blankNode.Attributes["length"].Value = (iBlankLength - _repeatA).ToString();
            }
            if (secRepeatNode != null)
            {
                _repeatB = Int32.Parse(secRepeatNode.Attributes["repeat"].Value);
                _repeatB = CalcHelper.CalcValue(_repeatB, _rate);
                secRepeatNode.Attributes["repeat"].Value = _repeatB.ToString();
                int iIn = Int32.Parse(secRepeatNode.Attributes["in"].Value);
                // Trailing repeat bounds that pointed at the entry's original out follow its new,
                // possibly revised, out. Other bounds are scaled.
                if (iIn == _out)
                {
                    iIn = _newOut;
                }
                else
                {
                    iIn = CalcHelper.CalcValue(iIn, _rate);
                }
                int iOut = Int32.Parse(secRepeatNode.Attributes["out"].Value);
                if (iOut == _out)
                {
                    iOut = _newOut;
                }
                else
                {
                    iOut = CalcHelper.CalcValue(iOut, _rate);
                }

                secRepeatNode.Attributes["in"].Value = iIn.ToString();
                secRepeatNode.Attributes["out"].Value = iOut.ToString();
            }
        }
    }
}
