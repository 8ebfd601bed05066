/*
 * Rewrites the timing values of a text-animation section of a project XML for a new frame rate.
 * ProfileXml removes the profile's description attribute and writes the target rate into
 * frame_rate_num. TextAnimationProducerPlaylist pairs one producer node with its playlist node.
 * Its constructor sorts the playlist's children. Replace then rescales the producer's in/out
 * attributes and its In/Out/length properties, then the playlist entries, then the producer's
 * filters, in that order, because the later steps read the clip range and begin/end times set by
 * the first. TextAnimationTrack runs Replace on each of its pairs and then gives the largest new
 * end time to its TextAnimationTractorXml. That class retimes the tractor and its transitions from
 * the pairs' new begin times and repeat counts.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace MovieMaker.ProjectXmlService.ExportFrameRate
{
    /// <summary>
    /// 动画元素 - <playlist>
    /// </summary>
    internal class PlaylistXml
    {
        private System.Xml.XmlNode _playlistNode;
        /// <summary>
        /// 开始时间
        /// </summary>
        private int _beginTime;
        public PlaylistXml(System.Xml.XmlNode playlistNode)
        {
            _playlistNode = playlistNode;
        }
    }

    /// <summary>
    /// 动画元素 - <producer>
    /// </summary>
    internal class ProducerXml
    {
        private System.Xml.XmlNode _producerNode;
        /// <summary>
        /// 转换后的pts 差值
        /// </summary>
        private double _rate;
        public ProducerXml(System.Xml.XmlNode producerNode, double rate)
        {
            _producerNode = producerNode;
            _rate = rate;
        }
    }
    /// <summary>
    /// 动画元素 - <profile>
    /// </summary>
    internal class ProfileXml
    {
        private System.Xml.XmlNode _profileNode;
        /// <summary>
        /// 转帧率的值
        /// </summary>
        private int _frameRate;
        public ProfileXml(System.Xml.XmlNode profileNode, int frameRate)
        {
            _profileNode = profileNode;
            _frameRate = frameRate;
        }
        /// <summary>
        /// Removes the description attribute only when it is present, then writes the target rate.
        /// frame_rate_num, by contrast, must already exist, or the write in ReplaceFrameRate throws
        /// a NullReferenceException.
        /// </summary>
        public void Replace()
        {
            System.Xml.XmlAttribute attrDescription = _profileNode.Attributes["description"];
            //删除文本动画描述属性
            if (attrDescription != null)
            {
                _profileNode.Attributes.Remove(attrDescription);
            }
            
            ReplaceFrameRate();
        }
        //更改帧率
        private void ReplaceFrameRate()
        {
            _profileNode.Attributes["frame_rate_num"].Value = _frameRate.ToString();
        }
    }
    /// <summary>
    /// 动画元素 - <producer> <playlist>
    /// </summary>
    internal class TextAnimationProducerPlaylist
    {
        /// <summary>
        /// Ratio received by Replace and passed to CalcHelper.CalcValue for every value that is not
        /// mapped exactly; it stays 0 until Replace runs.
        /// </summary>
        private double _rate;
        //<produce>结点
        private System.Xml.XmlNode _producerNode;
        //<playlist>结点
        private System.Xml.XmlNode _playlistNode;
        //<Producer>中开始的结点
        private System.Xml.XmlNode _blankNode;
        //滤镜列表
        private List<System.Xml.XmlNode> _filters;
        //<playlist> 的<producer>列表
        private List<System.Xml.XmlNode> _playlistProducers;
        //<playlist>其它结点
        private List<System.Xml.XmlNode> _playlistOthers;
        /// <summary>
        /// The clip's original In/Out frames and their converted counterparts (_newIn, _newOut) are
        /// set in ReplaceProducer. The playlist steps compare entry values against them, so an
        /// entry equal to the old In or Out gets exactly the new In or Out instead of a separately
        /// rescaled value.
        /// </summary>
        private int _in;
        private int _out;
        /// <summary>
        /// Inclusive frame count _out - _in + 1; for example, In 10 and Out 59 give 50.
        /// </summary>
        private int _duration;
        private int _newIn;
        private int _newOut;
        private int _newDuration;
        /// <summary>
        /// The clip's offset on its playlist, read from the blank's length. It stays 0 when there
        /// is no blank, and then _newBeginTime is never recalculated.
        /// </summary>
        private int _beginTime;
        private int _newBeginTime;
        /// <summary>
        /// Last frame of the clip on the playlist, inclusive: _beginTime + _duration - 1, so begin
        /// 100 with duration 50 ends at 149.
        /// </summary>
        private int _endTime;
        private int _newEndTime;
        /// <summary>
        /// Repeat count of the last keyframe entry handled by ReplaceTransition; each such entry
        /// overwrites it, and the tractor reads the converted value through NewRepeat.
        /// </summary>
        private int _repeat;
        private int _newRepeat;
        /// <summary>
        /// 持续时间
        /// </summary>
        internal int Duration
        {
            get
            {
                return _duration;
            }
        }
        /// <summary>
        /// 新的持续时间
        /// </summary>
        internal int NewDuration
        {
            get
            {
                return _newDuration;
            }
        }
        /// <summary>
        /// 新的开始时间
        /// </summary>
        internal int NewBeginTime
        {
            get
            {
                return _newBeginTime;
            }
        }
        /// <summary>
        /// 新的结束时间
        /// </summary>
        internal int NewEndTime
        {
            get
            {
                return _newEndTime;
            }
        }
        /// <summary>
        /// 持续时间
        /// </summary>
        internal int Repeat
        {
            get
            {
                return _repeat;
            }
        }
        /// <summary>
        /// 新的持续时间
        /// </summary>
        internal int NewRepeat
        {
            get
            {
                return _newRepeat;
            }
        }
        /// <summary>
        /// Init runs once here, so Replace works only on the children the playlist had at
        /// construction.
        /// </summary>
        public TextAnimationProducerPlaylist(System.Xml.XmlNode producerNode, System.Xml.XmlNode playlistNode)
        {
            _producerNode = producerNode;
            _playlistNode = playlistNode;
            Init();
        }
        //初始化
        private void Init()
        {
            // Each child goes into exactly one place. A blank becomes _blankNode, and the last one
            // wins. An entry with a producer attribute goes to _playlistProducers. Everything
            // else, including entries without a producer such as transitions, goes to
            // _playlistOthers.
            _playlistProducers = new List<System.Xml.XmlNode>();
            _playlistOthers = new List<System.Xml.XmlNode>();
            //找出<playlist>中重要的元素
            for (int i = 0; i < _playlistNode.ChildNodes.Count; i++)
            {
                System.Xml.XmlNode node = _playlistNode.ChildNodes[i];
                if (node.Name == "blank")
                {
                    _blankNode = node;
                }
                else if (node.Name == "entry")
                {
                    //<producer>
                    //<transition>
                    if (node.Attributes["producer"] != null)
                    {
                        _playlistProducers.Add(node);
                    }
                    else
                    {
                        _playlistOthers.Add(node);
                    }
                }
                else
                {
                    _playlistOthers.Add(node);
                }
            }
            //得到开始时间
            if (_blankNode != null)
            {
                // A blank without a length attribute throws a NullReferenceException, and a
                // non-numeric length throws a FormatException from int.Parse.
                _beginTime = int.Parse(_blankNode.Attributes["length"].Value);
            }
        }
        /// <summary>
        /// 替换
        /// </summary>
        /// <param name="mainPlaylist">主轨的开始时间，持续时间，还有新的 开始时间，持续时间</param>
        /// <param name="rate">分辨率的比率</param>
        public void Replace(List<MainTrackProducerPlaylist> mainPlaylist, double rate)
        {
            // The order of the three steps matters. ReplaceProducer fills _in, _out, _newIn,
            // _newOut, the begin/end times and _filters, and ReplacePlaylist and ReplaceFilter
            // read those values afterwards.
            _rate = rate;
            //替换循环结点
            ReplaceProducer(mainPlaylist);
            //替换其它结点
            ReplacePlaylist();
            //替换滤镜
            ReplaceFilter(_filters);
        }

        //替换循环结点
        private void ReplaceProducer(List<MainTrackProducerPlaylist> mainPlaylist)
        {
            // Scans the producer's children once. Property nodes named length, In and Out are kept
            // for rewriting, and filter elements are collected for ReplaceFilter. A filter whose
            // name attribute is length, In or Out is taken as that property instead.
            System.Xml.XmlNode in_node = null;
            System.Xml.XmlNode out_node = null;
            System.Xml.XmlNode length_node = null;
            _filters = new List<System.Xml.XmlNode>();
            //得到<producer>id
            string producerId = _producerNode.Attributes["id"].Value;
            for (int i = 0; i < _producerNode.ChildNodes.Count; i++)
            {
                System.Xml.XmlNode node = _producerNode.ChildNodes[i];
                string attrName = "";
                if (node.Attributes["name"] != null)
                {
                    attrName = node.Attributes["name"].Value;
                }
                if (attrName == "length")
                {
                    length_node = node;
                }
                else if (attrName == "In")
                {
                    //属性In
                    in_node = node;
                }
                else if (attrName == "Out")
                {
                    //属性Out
                    out_node = node;
                }
                else if (node.Name == "filter")
                {
                    //<filter>
                    _filters.Add(node);
                }
            }
            // The producer's in and out attributes count as 0 when absent, and they are written
            // back only when present.
            int in_val = 0;  //秒数的原始开始值
            if (_producerNode.Attributes["in"] != null)
            {
                in_val = int.Parse(_producerNode.Attributes["in"].Value);
            }
            int out_val = 0;  //秒数的原始结束值
            if (_producerNode.Attributes["out"] != null)
            {
                out_val = int.Parse(_producerNode.Attributes["out"].Value);
            }
            //转换后的开始秒数
            in_val = in_val == _in ? _newIn : CalcHelper.CalcValue(in_val, _rate);
            //转换后的结束秒数
            out_val = out_val == _out ? _newOut : CalcHelper.CalcValue(out_val, _rate);
            // The mapping just above compares against _in/_out and uses _newIn/_newOut before they
            // are recomputed further down. On the first Replace all four are still 0, so an
            // attribute of 0 stays 0 and any other value goes through CalcHelper.CalcValue.
            if (_producerNode.Attributes["in"] != null)
            {
                _producerNode.Attributes["in"].Value = in_val.ToString();
            }
            if (_producerNode.Attributes["out"] != null)
            {
                _producerNode.Attributes["out"].Value = out_val.ToString();
            }
            // The original length property, 0 when absent. It is compared with _duration below to
            // choose how the new length is derived.
            int length = 0;
            if (length_node != null)
            {
                length = int.Parse(length_node.InnerText);
            }

            // The clip range comes from the In/Out properties when both exist. Otherwise it comes
            // from the in/out attributes of the first playlist child whose producer attribute
            // equals this producer's id. If neither exists, _in and _out keep their previous
            // values.
            if (in_node == null || out_node == null)
            {
                System.Xml.XmlNode node = FindPlaylistNode(producerId);
                if (node != null)
                {
                    this._in = int.Parse(node.Attributes["in"].Value);
                    this._out = int.Parse(node.Attributes["out"].Value);
                }
            }
            else
            {
                _in = int.Parse(in_node.InnerText);
                _out = int.Parse(out_node.InnerText);
            }
            // With In 10, Out 59 and a blank of 100, _duration is 50 and _endTime is 149.
            _duration = _out - _in + 1;
            _endTime = _beginTime + _duration - 1;
            //转换帧
            _newIn = CalcHelper.CalcValue(_in, _rate);
            _newOut = CalcHelper.CalcValue(_out, _rate);
            _newDuration = _newOut - _newIn + 1;
            
            // The In/Out properties are rewritten only when both exist; on the fallback path the
            // matching playlist entry is converted later by ReplacePlaylistInOut.
            if (in_node != null && out_node != null)
            {
                //转换开始帧
                   in_node.InnerText = _newIn.ToString();
                //转换结束帧
               out_node.InnerText = _newOut.ToString();
            }
         
            // A clip with a nonzero begin time is placed relative to the first main-track clip
            // containing that frame, keeping the fraction of that clip that remains after the
            // begin. Example: BeginTime 100, EndTime 199, Duration 100, NewEndTime 49, NewDuration
            // 50, begin 150. The ratio is (199-150)/100 = 0.49, and the new begin is (int)(49 -
            // 24.5) = 24. Without a containing clip, the begin time is rescaled directly.
            if (_beginTime != 0)
            {
                MainTrackProducerPlaylist mainTrack = mainPlaylist.Find(d => d.BeginTime <= _beginTime && d.EndTime >= _beginTime);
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
            // The new end time is inclusive, like _endTime.
            _newEndTime = _newBeginTime + _newDuration - 1;

            // If the length property equals the clip duration, it becomes the new duration.
            // Otherwise it is rebuilt from the converted in/out attributes; for example, if they
            // became 0 and 49, the length is 50.
            if (length == _duration)
            {
                if (length_node != null)
                {
                    length_node.InnerText = _newDuration.ToString();
                }
            }
            else
            {
                if (length_node != null)
                {
                    length_node.InnerText = (out_val - in_val + 1).ToString();
                }
            }
            //变换开始帧
            if (_blankNode != null)
            {
                // The blank now holds the new begin time, which moves the clip to its new offset
                // on the playlist.
                _blankNode.Attributes["length"].Value = _newBeginTime.ToString();
            }
        }

        //得到<playlist>
        private System.Xml.XmlNode FindPlaylistNode(string producerId)
        {
            // Returns the first child whose producer attribute equals the id, or null when none
            // does.
            for (int i = 0; i < _playlistNode.ChildNodes.Count; i++)
            {
                System.Xml.XmlNode node = _playlistNode.ChildNodes[i];
                System.Xml.XmlAttribute value = node.Attributes["producer"];
                if (value != null)
                {
                    if (value.Value == producerId)
                    {
                        return node;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Producer entries and the remaining children share the in/out mapping. Only producer
        /// entries get the last-entry fit, and only the others get clamped to _newOut.
        /// </summary>
        private void ReplacePlaylist()
        {
            ReplacePlaylistProducers();
            ReplacePlaylistOthers();
        }
        //替换播放列表中<producer>
        private void ReplacePlaylistProducers()
        {
            // Running sum of (out + 1) over the non-keyframe entries after conversion, which is
            // their total inclusive frame count so far.
            int out_val_accumulate = 0;
            //编历替换<playlist>中<producer>
            for (int i = 0; i < _playlistProducers.Count; i++)
            {
                System.Xml.XmlNode node = _playlistProducers[i];
                //key节点
                if (node.Attributes["repeat"] != null)
                {
                    ReplaceTransition(node);
                }
                else
                {
                    //转换开始、结束帧
                    ReplacePlaylistInOut(node);
                    //最后一帧
                    if (node.Attributes["out"] != null)
                    {
                        int out_val = int.Parse(node.Attributes["out"].Value);
                        out_val_accumulate += out_val + 1;
                        // The last entry's out is set so that the whole run ends on _newOut.
                        // Example: new outs 29 and 19 and _newOut 59 give sums of 30 and 50. The
                        // length of the entries before the last is 50 - 19 - 1 = 30, so the last
                        // out becomes 29. This applies only when the final list item is not a
                        // keyframe entry.
                        if (i == _playlistProducers.Count - 1)
                        {
                            int length = out_val_accumulate - out_val - 1;
                            int val = _newOut - length;
                            node.Attributes["out"].Value = val.ToString();
                        }                              
                    }
                }
            }
        }
        //替换<transition>
        private void ReplaceTransition(System.Xml.XmlNode node)
        {
            // A nonzero out collapses the entry to the single frame _newOut (in and out both set
            // to it), while an out of 0 leaves both untouched. The in, out and repeat attributes
            // must all exist.
            System.Xml.XmlAttribute attrRepeat = node.Attributes["repeat"];
            //属性out
            if (int.Parse(node.Attributes["out"].Value) != 0)
            {
                node.Attributes["out"].Value = _newOut.ToString();
                node.Attributes["in"].Value = _newOut.ToString();
            }
            int repeat = int.Parse(attrRepeat.Value);
            _repeat = repeat;
            //转换帧
            _newRepeat = CalcHelper.CalcValue(repeat, _rate);
            attrRepeat.Value = _newRepeat.ToString();
        }
        //替换除<producer>之外的其它相关结点
        private void ReplacePlaylistOthers()
        {
            // The other children are converted like producer entries, then clamped so that no out
            // passes the clip's new last frame.
            for (int i = 0; i < _playlistOthers.Count; i++)
            {
                System.Xml.XmlNode node = _playlistOthers[i];
                //转换开始、结束帧
                ReplacePlaylistInOut(node);
                //转换out >  最大帧数
                if (node.Attributes["out"] != null && int.Parse(node.Attributes["out"].Value) > _newOut)
                {
                    node.Attributes["out"].Value = _newOut.ToString();
                }
            }
        }
        //转换开始、结束帧
        private void ReplacePlaylistInOut(System.Xml.XmlNode node)
        {
            //开始值
            if (node.Attributes["in"] != null)
            {
                // Values equal to the old clip In/Out map exactly to the new ones, so entries
                // spanning the whole clip stay aligned with the producer; any other value is
                // rescaled on its own.
                int inVal = int.Parse(node.Attributes["in"].Value);
                if (inVal == _in)
                {
                    node.Attributes["in"].Value = _newIn.ToString();
                }
                else
                {
                    node.Attributes["in"].Value = CalcHelper.CalcValue(inVal, _rate).ToString();
                }
            }
            //结束值
            if (node.Attributes["out"] != null)
            {
                int outVal = int.Parse(node.Attributes["out"].Value);
                if (outVal == _out)
                {
                    node.Attributes["out"].Value = _newOut.ToString();
                }
                else
                {
                    node.Attributes["out"].Value = CalcHelper.CalcValue(outVal, _rate).ToString();
                }
            }
        }
        //替换滤镜
        private void ReplaceFilter(List<System.Xml.XmlNode> filters)
        {
            // Filter times are positions on the playlist, not in the clip. An in equal to
            // _beginTime takes _newBeginTime and an out equal to _endTime takes _newEndTime, so a
            // filter covering the whole clip still covers it; other values are rescaled
            // independently.
            foreach (System.Xml.XmlNode node in filters)
            {
                System.Xml.XmlAttribute attrIn = node.Attributes["in"];
                if (attrIn != null)
                {
                    int value = int.Parse(attrIn.Value);
                    if (value == _beginTime)
                    {
                        node.Attributes["in"].Value = _newBeginTime.ToString();
                    }
                    else
                    {
                        node.Attributes["in"].Value = CalcHelper.CalcValue(value, _rate).ToString();
                    }
                }
                System.Xml.XmlAttribute attrOut = node.Attributes["out"];
                if (attrOut != null)
                {
                    int value = int.Parse(attrOut.Value);
                    if (value == _endTime)
                    {
                        node.Attributes["out"].Value = _newEndTime.ToString();
                    }
                    else
                    {
                        node.Attributes["out"].Value = CalcHelper.CalcValue(value, _rate).ToString();
                    }
                }
            }
        }
    }
    /// <summary>
    /// 替换Playlist轨的<entry>
    /// </summary>
    internal class TextAnimationTrack
    {
        private string _trackId;
        private double _rate;
        /// <summary>
        /// Pairs are kept in the order they were added. TextAnimationTractorXml indexes this list
        /// by the a_track and b_track numbers, so the order must match the tractor's track
        /// numbering.
        /// </summary>
        private List<TextAnimationProducerPlaylist> _lstProducerPlaylist;
        /// <summary>
        /// Only one tractor is kept; a second AddTractor replaces the first.
        /// </summary>
        private TextAnimationTractorXml _tractorXml;
        public string TrackId
        {
            get
            {
                return _trackId;
            }
        }
        public TextAnimationTrack(string trackId)
        {
            _trackId = trackId;
            _lstProducerPlaylist = new List<TextAnimationProducerPlaylist>();
        }
        //TextAnimationProducerPlaylist
        public void Add(TextAnimationProducerPlaylist producerPlaylist)
        {
            _lstProducerPlaylist.Add(producerPlaylist);
        }
        //TextAnimationTractor
        public void AddTractor(TextAnimationTractorXml tractorXml)
        {
            _tractorXml = tractorXml;
        }
        public void Replace(List<MainTrackProducerPlaylist> mainPlaylist, double rate)
        {
            // Every pair is converted before the tractor, because the tractor reads their
            // NewEndTime, NewBeginTime and NewRepeat. maxEndTime is the largest new end time, or 0
            // when there are no pairs.
            _rate = rate;
            //替换playlist的entry
            for (int i = 0; i < _lstProducerPlaylist.Count; i++)
            {
                _lstProducerPlaylist[i].Replace(mainPlaylist, _rate);
            }
            //得到产生交践中结束时间
            int maxEndTime = _lstProducerPlaylist.Count == 0 ? 0 : _lstProducerPlaylist.Max(t => t.NewEndTime);
            //替换交践
            if (_tractorXml != null)
            {
                _tractorXml.Replace(maxEndTime, _lstProducerPlaylist, _rate);
            }
        }
    }
    /// <summary>
    /// 替换Tractor
    /// </summary>
    internal class TextAnimationTractorXml
    {
        private double _rate;
        private System.Xml.XmlNode _tractorNode;
        public TextAnimationTractorXml(System.Xml.XmlNode tractorNode)
        {
            _tractorNode = tractorNode;
        }
        /// <summary>
        /// 替换
        /// </summary>
        /// <param name="endTime">交践结束时间</param>
        /// <param name="lstProducerPlaylist">playlist的entry数组</param>
        /// <param name="rate">与转帧率的比值</param>
        public void Replace(int endTime, List<TextAnimationProducerPlaylist> lstProducerPlaylist, double rate)
        {
            // The tractor's out becomes the latest new end time among the pairs, but only when
            // that attribute exists; its in is not changed.
            _rate = rate;
            if (_tractorNode.Attributes["out"] != null)
            {
                _tractorNode.Attributes["out"].Value = endTime.ToString();
            }
            ReplaceTractorChild(lstProducerPlaylist);
        }
        //替换Tractor的<transition>
        private void ReplaceTractorChild(List<TextAnimationProducerPlaylist> lstProducerPlaylist)
        {
            // Only transition and filter children are changed; track and other children keep their
            // values.
            for (int i = 0; i < _tractorNode.ChildNodes.Count; i++)
            {
                System.Xml.XmlNode node = _tractorNode.ChildNodes[i];
                if (node.Name == "transition")
                {
                    ReplaceTransition(node, lstProducerPlaylist);
                }
                else if (node.Name == "filter")
                {
                    ReplaceOtherFilter(node);
                }
            }
        }
        //替换Tractor的<transition>
        private void ReplaceTransition(System.Xml.XmlNode node, List<TextAnimationProducerPlaylist> lstProducerPlaylist)
        {
            // Both track numbers start at -1, so a transition that lacks either property is left
            // unchanged. Every child must have a name attribute, and both numbers must be valid
            // indexes into lstProducerPlaylist, or the lookup throws ArgumentOutOfRangeException.
            int a_track = -1;
            int b_track = -1;
            for (int i = 0; i < node.ChildNodes.Count; i++)
            {
                System.Xml.XmlNode childNode = node.ChildNodes[i];
                string attrName = childNode.Attributes["name"].Value;
                if (attrName == "a_track")
                {
                    a_track = int.Parse(childNode.InnerText);
                }
                else if (attrName == "b_track")
                {
                    b_track = int.Parse(childNode.InnerText);
                }
            }
            if (a_track != -1 && b_track != -1)
            {
                // The transition starts where the b clip now begins and lasts as long as the two
                // clips' new repeat counts combined; for example, b begins at 120 with repeats 12
                // and 13, giving in 120 and out 145.
                TextAnimationProducerPlaylist producerPlaylist_a = lstProducerPlaylist[a_track];
                TextAnimationProducerPlaylist producerPlaylist_b = lstProducerPlaylist[b_track];
                //Tractor的out值 = track1(playlist的entry) 的新的开始帧 + track0、track1 的transition 新的帧数
                node.Attributes["in"].Value = producerPlaylist_b.NewBeginTime.ToString();
                node.Attributes["out"].Value = (producerPlaylist_b.NewBeginTime + producerPlaylist_a.NewRepeat + producerPlaylist_b.NewRepeat).ToString();
            }
        }
        //转换其它滤镜
        private void ReplaceOtherFilter(System.Xml.XmlNode node)
        {
            // Tractor-level filters are not tied to a clip, so both ends are rescaled
            // independently.
            System.Xml.XmlAttribute attrIn = node.Attributes["in"];
            System.Xml.XmlAttribute attrOut = node.Attributes["out"];
            if (attrIn != null)
            {

                int value = int.Parse(attrIn.Value);
                int result = CalcHelper.CalcValue(value, _rate);
                node.Attributes["in"].Value = result.ToString();
            }
            if (attrOut != null)
            {
                int value = int.Parse(attrOut.Value);
                int result = CalcHelper.CalcValue(value, _rate);
                node.Attributes["out"].Value = result.ToString();
            }
        }
    }
}
