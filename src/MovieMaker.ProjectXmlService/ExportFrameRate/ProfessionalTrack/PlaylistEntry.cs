/*
 * Wraps one playlist entry element: it reads producer, in, out and an optional repeat at
 * construction and later writes new values back. Convert rescales only the repeat count and takes
 * in/out as given by the caller. SetTrack0InOut sets in/out alone and leaves the repeat as it was.
 */
using System;
using System.Xml;

namespace MovieMaker.ProjectXmlService.ExportFrameRate.ProfessionalTrack
{
    internal class PlaylistEntry
    {
        private XmlNode _xmlNode;

        /// <summary>
        /// Producer
        /// </summary>
        public string Producer { get; private set; }
        /// <summary>
        /// 开始帧
        /// </summary>
        public int InVal { get; private set; }
        /// <summary>
        /// 结束帧
        /// </summary>
        public int OutVal { get; private set; }
        /// <summary>
        /// 持续帧
        /// </summary>
        public int Duration { get; private set; }

        /// <summary>
        /// 开场、结束交践帧（可同一入口数据）
        /// </summary>
        public int Repeat { get; private set; }

        /// <summary>
        /// 新开始帧
        /// </summary>
        public int NewInVal { get; private set; }
        /// <summary>
        /// 新结束帧
        /// </summary>
        public int NewOutVal { get; private set; }
        /// <summary>
        /// 新开场、结束交践帧
        /// </summary>
        public int NewRepeat { get; private set; }
        /// <summary>
        /// 新持续帧
        /// </summary>
        public int NewDuration { get; private set; }

        public XmlNode XmlNode => _xmlNode;

        public PlaylistEntry(XmlNode node)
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
            // The producer, in and out attributes must exist or construction throws. Values that
            // don't parse leave their property at 0, and repeat may be absent, in which case
            // Repeat stays 0.
            Producer = _xmlNode.Attributes["producer"].Value;
            if (int.TryParse(_xmlNode.Attributes["in"].Value, out int inVal))
            {
                InVal = inVal;
            }
            if (int.TryParse(_xmlNode.Attributes["out"].Value, out int outVal))
            {
                OutVal = outVal;
            }
            if (_xmlNode.Attributes["repeat"] != null && int.TryParse(_xmlNode.Attributes["repeat"].Value, out int repeat))
            {
                Repeat = repeat;
            }
            // This duration is exclusive, out minus in, so in 0 and out 49 give 49, unlike the
            // inclusive counts in TextAnimationProducerPlaylist.
            Duration = OutVal - InVal;
        }

        /// <summary>
        /// 帧率转换
        /// </summary>
        /// <param name="inVal">新开始帧</param>
        /// <param name="outVal">新结束帧</param>
        /// <param name="rate">帧率比值</param>
        public void Convert(int inVal, int outVal, decimal rate)
        {
            // The repeat is rescaled even when the node has no repeat attribute. The result is
            // written back only when the attribute exists, but Playlist still reads NewRepeat when
            // it computes its blank length.
            NewRepeat = CalcHelper.CalcRateValue(Repeat, rate, out _);
            NewInVal = inVal;
            NewOutVal = outVal;
            // NewDuration stays exclusive, matching Duration.
            NewDuration = NewOutVal - NewInVal;

            _xmlNode.Attributes["in"].Value = NewInVal.ToString();
            _xmlNode.Attributes["out"].Value = NewOutVal.ToString();
            if (_xmlNode.Attributes["repeat"] != null)
            {
                _xmlNode.Attributes["repeat"].Value = NewRepeat.ToString();
            }
        }

        /// <summary>
        /// 设置Track0的值
        /// </summary>
        /// <param name="inVal"></param>
        /// <param name="outVal"></param>
        public void SetTrack0InOut(int inVal, int outVal)
        {
            // NewRepeat keeps whatever Convert last set, or 0 if Convert never ran.
            this.NewInVal = inVal;
            this.NewOutVal = outVal;
            this.NewDuration = NewOutVal - NewInVal;

            _xmlNode.Attributes["in"].Value = NewInVal.ToString();
            _xmlNode.Attributes["out"].Value = NewOutVal.ToString();
        }
        #endregion
    }
}
