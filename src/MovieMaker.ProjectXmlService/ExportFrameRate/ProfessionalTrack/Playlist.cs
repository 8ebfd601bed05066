/*
 * Wraps one playlist element, whose leading blank gives the clip's offset and whose entries are
 * wrapped as PlaylistEntry objects. The constructor parses both. Convert later rewrites the
 * entries from a Producer's already converted in/out values, then sets the blank so that the clip
 * lands on the new begin time. BeginTime and every Repeat-based property read the first or last
 * entry, so they throw InvalidOperationException on a playlist with no entries.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml;

namespace MovieMaker.ProjectXmlService.ExportFrameRate.ProfessionalTrack
{
    internal class Playlist
    {
        private XmlNode _xmlNode;

        //Blank
        private XmlNode _blankLengthXml;

        #region 初始属性
        public string Id { get; private set; }

        public int BlankLength { get; private set; }

        /// <summary>
        /// The blank is shortened by the first entry's new repeat, so that blank plus the lead-in
        /// repeat equals NewBeginTime; NewBeginTime 100 with NewRepeatIn 12 gives a blank of 88.
        /// </summary>
        public int NewBlankLength { get => NewBeginTime - NewRepeatIn; }

        /// <summary>
        /// The original start of the clip proper is the blank followed by the first entry's repeat
        /// frames; a blank of 176 with repeat 24 gives 200.
        /// </summary>
        public int BeginTime { get => BlankLength + RepeatIn; }
        #endregion

        #region 转换属性
        public int NewBeginTime { get; private set; }
        #endregion

        #region 子元素
        private List<PlaylistEntry> _lstEntries = new List<PlaylistEntry>();
        #endregion

        #region Repeat关键帧
        /// <summary>
        /// Producer
        /// </summary>
        public string Producer => _lstEntries.First().Producer;
        /// <summary>
        /// 开始帧
        /// </summary>
        public int RepeatIn => _lstEntries.First().Repeat;
        /// <summary>
        /// 结束帧
        /// </summary>
        public int RepeatOut => _lstEntries.Last().Repeat;

        /// <summary>
        /// 转换后开始帧
        /// </summary>
        public int NewRepeatIn => _lstEntries.First().NewRepeat;
        /// <summary>
        /// 转换后结束帧
        /// </summary>
        public int NewRepeatOut => _lstEntries.Last().NewRepeat;
        #endregion

        public Playlist(XmlNode node)
        {
            _xmlNode = node;
            Analysis();
        }

        #region 基础实现
        /// <summary>
        /// 节点解析
        /// </summary>
        private void Analysis()
        {
            Id = _xmlNode.Attributes["id"].Value;
            for (int i = 0; i < _xmlNode.ChildNodes.Count; i++)
            {
                XmlNode childNode = _xmlNode.ChildNodes[i];
                if (childNode.Name == "blank")
                {
                    _blankLengthXml = childNode;
                    // A non-numeric length leaves BlankLength at 0, and a blank without a length
                    // attribute throws.
                    if (int.TryParse(childNode.Attributes["length"].Value, out int length))
                    {
                        BlankLength = length;
                    }
                }
                else if (childNode.Name == "entry")
                {
                    _lstEntries.Add(new PlaylistEntry(childNode));
                }
            }
        }

        /// <summary>
        /// 帧率转换
        /// </summary>
        /// <param name="newBeginTime">新开始帧</param>
        /// <param name="producer">绑定producer服务</param>
        /// <param name="rate">帧率比值</param>
        /// <param name="document">xml管理</param>
        public void Convert(int newBeginTime, Producer producer, decimal rate, XmlDocument document)
        {
            // The producer must be converted first, since entries take its NewInVal and NewOutVal.
            // A single entry gets the full new range. With two or three entries and a repeat on
            // the first or last, a leading repeat entry is pinned to the new in and a trailing one
            // to the new out. A plain entry, or the middle one of three, gets the full range.
            // Without repeats the entries are rebuilt. Four or more entries with a repeat stay
            // unconverted, and no entries throws.
            this.NewBeginTime = newBeginTime;
            {
                if (_lstEntries.Count == 1)
                {
                    _lstEntries[0].Convert(producer.NewInVal, producer.NewOutVal, rate);
                }
                else if (_lstEntries.First().Repeat != 0 || _lstEntries.Last().Repeat != 0)
                {
                    if (_lstEntries.Count == 2)
                    {
                        PlaylistEntry first = _lstEntries[0];
                        PlaylistEntry last = _lstEntries[1];
                        if (first.Repeat != 0)
                        {
                            first.Convert(producer.NewInVal, producer.NewInVal, rate);
                        }
                        else
                        {
                            first.Convert(producer.NewInVal, producer.NewOutVal, rate);
                        }
                        if (last.Repeat != 0)
                        {
                            last.Convert(producer.NewOutVal, producer.NewOutVal, rate);
                        }
                        else
                        {
                            last.Convert(producer.NewInVal, producer.NewOutVal, rate);
                        }
                    }
                    else if (_lstEntries.Count == 3)
                    {
                        PlaylistEntry first = _lstEntries[0];
                        PlaylistEntry middle = _lstEntries[1];
                        PlaylistEntry last = _lstEntries[2];

                        first.Convert(producer.NewInVal, producer.NewInVal, rate);
                        middle.Convert(producer.NewInVal, producer.NewOutVal, rate);
                        last.Convert(producer.NewOutVal, producer.NewOutVal, rate);
                    }
                }
                else
                {
                    SetAnimationEntry(producer, rate, document);
                }
            }
            // The blank is written last because NewBlankLength reads the first entry's NewRepeat,
            // which the entry conversions set. On the SetAnimationEntry path no entry is
            // converted, so NewRepeat is still 0 and the blank equals NewBeginTime.
            if (_blankLengthXml != null && _blankLengthXml.Attributes["length"] != null)
            {
                _blankLengthXml.Attributes["length"].Value = NewBlankLength.ToString();
            }
        }

        private void SetAnimationEntry(Producer producer, decimal rate, XmlDocument document)
        {
            //被移除
            foreach (PlaylistEntry curEntry in _lstEntries)
            {
                _xmlNode.RemoveChild(curEntry.XmlNode);
            }
            //增加Entry
            string prodId = producer.Id;
            // Each full entry spans 0..NewSrcLength-1 and counts one extra frame except the last.
            // For NewSrcLength 11 and NewDuration 35, loopCount is 3 and the count runs 11, 22,
            // 32. A NewSrcLength of 1 makes the divisor 0 and throws DivideByZeroException.
            int newMaxLen = producer.NewSrcLength - 1;
            int loopCount = producer.NewDuration / newMaxLen;
            int cumulateDuration = 0;
            for (int i = 0; i < loopCount; i++)
            {
                XmlElement newEntry = document.CreateElement("entry");
                newEntry.SetAttribute("producer", prodId);
                newEntry.SetAttribute("in", "0");
                newEntry.SetAttribute("out", newMaxLen.ToString());

                cumulateDuration += newMaxLen;
                //处理最后一个点
                if (i != loopCount - 1)
                {
                    cumulateDuration++;
                }
                _xmlNode.AppendChild(newEntry);
            }

            // The tail entry covers what the full passes left; with the numbers above, lastTime is
            // 3, so the tail spans 0..2. When the passes fit exactly, no tail is added.
            int lastTime = producer.NewDuration - cumulateDuration;
            if (lastTime > 0)
            {
                XmlElement newEntry = document.CreateElement("entry");
                newEntry.SetAttribute("producer", prodId);
                newEntry.SetAttribute("in", "0");
                newEntry.SetAttribute("out", (producer.NewDuration - cumulateDuration - 1).ToString());
                _xmlNode.AppendChild(newEntry);
            }
        }

        /// <summary>
        /// 设置Track0的值
        /// </summary>
        /// <param name="inVal"></param>
        /// <param name="outVal"></param>
        public void SetTrack0InOut(int inVal, int outVal)
        {
            _lstEntries.First().SetTrack0InOut(inVal, outVal);
        }
        #endregion
    }
}
