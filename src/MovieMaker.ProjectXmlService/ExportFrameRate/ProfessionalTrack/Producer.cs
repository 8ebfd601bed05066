/*
 * Wraps one producer element. Construction reads the in/out attributes, the length, TrackID, In,
 * Out and resource properties, and wraps each filter child as a ProducerFilter. Convert rescales
 * the source range and the clip's In/Out by a decimal rate, then converts audio and other filters
 * as separate chains. The gap between CalcRateValue's decimal output and its integer result is
 * carried across calls in cumulativeError, and a frame is added whenever it reaches 1.
 * Playlist.Convert reads the new values, so each producer is converted before its playlist.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml;

namespace MovieMaker.ProjectXmlService.ExportFrameRate.ProfessionalTrack
{
    internal class Producer
    {
        private XmlNode _xmlNode;
        //滤镜列表
        private List<ProducerFilter> _lstFilters;

        private XmlNode _inXmlNode;
        private XmlNode _lengthXmlNode;
        private XmlNode _outXmlNode;
        /// <summary>
        /// Set when the resource ends in .html in any letter case; such producers take their new
        /// source length from the converted clip duration.
        /// </summary>
        private bool _isHtml;
        #region 初始属性
        public string Id { get; set; }
        public int SrcIn { get; private set; }
        public int SrcOut { get; private set; }
        public int SrcLength { get; private set; }
        public int InVal { get; private set; }
        public int OutVal { get; private set; }
        public string TrackId { get; private set; }
        public int Duration { get; private set; }
        #endregion

        #region 转换属性
        public int NewSrcIn { get; private set; }
        public int NewSrcOut { get; private set; }
        public int NewSrcLength { get; private set; }
        public int NewInVal { get; private set; }
        public int NewOutVal { get; private set; }
        public int NewDuration { get; private set; }
        #endregion

        public Producer(XmlNode node)
        {
            _xmlNode = node;
            Analysis();
        }

        #region 基础实现
        private void Analysis()
        {
            FindBasicInfo();
            FindFilter();
        }

        private void FindBasicInfo()
        {
            Id = _xmlNode.Attributes["id"].Value;
            // The in and out attributes must exist; values that don't parse leave SrcIn/SrcOut at
            // 0.
            if (int.TryParse(_xmlNode.Attributes["in"].Value, out int srcIn))
            {
                SrcIn = srcIn;
            }
            if (int.TryParse(_xmlNode.Attributes["out"].Value, out int srcOut))
            {
                SrcOut = srcOut;
            }
            //子元素
            for (int i = 0; i < _xmlNode.ChildNodes.Count; i++)
            {
                XmlNode childNode = _xmlNode.ChildNodes[i];
                if (childNode.Attributes["name"] != null)
                {
                    string attrName = childNode.Attributes["name"].Value;
                    if (attrName == "length")
                    {
                        // A property that fails to parse leaves its value at 0 and its node null,
                        // and ConvertBasicInfo then throws when it writes to that node.
                        if (int.TryParse(childNode.InnerText, out int length))
                        {
                            SrcLength = length;
                            _lengthXmlNode = childNode;
                        }
                    }
                    else if (attrName == "TrackID")
                    {
                        TrackId = childNode.InnerText;
                    }
                    else if (attrName == "In")
                    {
                        if (int.TryParse(childNode.InnerText, out int inVal))
                        {
                            InVal = inVal;
                            _inXmlNode = childNode;
                        }
                    }
                    else if (attrName == "Out")
                    {
                        if (int.TryParse(childNode.InnerText, out int outVal))
                        {
                            OutVal = outVal;
                            _outXmlNode = childNode;
                        }
                    }
                    else if (attrName == "resource")
                    {
                        _isHtml = childNode.InnerText.ToUpper().EndsWith(".HTML");
                    }                       
                }
            }

            // An exclusive difference: In 0 and Out 99 give 99.
            this.Duration = OutVal - InVal;
        }

        private void FindFilter()
        {
            _lstFilters = new List<ProducerFilter>();
            //子元素
            for (int i = 0; i < _xmlNode.ChildNodes.Count; i++)
            {
                XmlNode childNode = _xmlNode.ChildNodes[i];
                if (childNode.Name == "filter")
                {
                    _lstFilters.Add(new ProducerFilter(childNode));
                }
            }
        }

        /// <summary>
        /// 帧率转换
        /// </summary>
        /// <param name="rate"></param>
        /// <param name="isLast">是否最后一个元素</param>
        /// <param name="cumulativeError">计算持续时长 累计小数</param>
        public void Convert(decimal rate,bool isLast,ref decimal cumulativeError)
        {
            ConvertBasicInfo(rate, isLast, ref cumulativeError);
            ConvertFilter(rate);
        }

        private void ConvertBasicInfo(decimal rate, bool isLast, ref decimal cumulativeError)
        {
            //in_out 换算
            int srcDuration = SrcOut - SrcIn;
            int newDuration = CalcHelper.CalcRateValue(srcDuration, rate, out _);
            if(newDuration < 0)
            {
                newDuration = int.MaxValue -1 ;
            }
            int newIn = CalcHelper.CalcRateValue(SrcIn, rate, out _);
            int newOut = newIn + newDuration;

            NewSrcIn = newIn;
            NewSrcOut = newOut;
            NewSrcLength = newDuration+ 1;

            // The clip length is counted inclusively, minus one for the last producer. Each
            // non-last producer then gives up one frame, and a frame is added back whenever the
            // carried error reaches 1. Example: In 0, Out 99, not last, gives duration 100. If
            // that rescales to 50 with a decimal result of exactly 50, the error is unchanged,
            // newDuration becomes 49, and Out is newIn + 49.
            int duration = OutVal - InVal + 1;
            if (isLast)
            {
                duration = duration - 1;    //减去最后元素 多余的一个值
            }
            newDuration = CalcHelper.CalcRateValue(duration, rate,out decimal dRemByDuration);
            cumulativeError += dRemByDuration - newDuration;
            if (!isLast)
            {
                newDuration -=  1;  //给最后个值腾出个位置 
            }
            if (cumulativeError >= 1)
            {
                newDuration += 1;
                cumulativeError -= 1;
            }
            newIn = CalcHelper.CalcRateValue(InVal, rate, out _);
            newOut = newIn + newDuration;

            NewInVal = newIn;
            NewOutVal = newOut;
            NewDuration = newDuration;
            // For HTML producers the source length follows the clip, replacing the rescaled source
            // span computed above.
            if (_isHtml)
            {
                NewSrcLength = NewDuration + 1;
            }
            // These writes need the length, In and Out property nodes found during parsing.
            _xmlNode.Attributes["in"].Value = NewSrcIn.ToString();
            _xmlNode.Attributes["out"].Value = NewSrcOut.ToString();
            _lengthXmlNode.InnerText = NewSrcLength.ToString();

            _inXmlNode.InnerText = NewInVal.ToString();
            _outXmlNode.InnerText = NewOutVal.ToString();
        }
        private void ConvertFilter(decimal rate)
        {
            // Audio and other filters are each sorted by in value and converted in that order.
            // Each filter receives the previous filter of its own kind, so the two chains never
            // see each other.
            var lstAudio = _lstFilters.Where(t => t.IsAudio).OrderBy(t => t.InVal);
            var lstOther = _lstFilters.Where(t => !t.IsAudio).OrderBy(t => t.InVal);
            ProducerFilter lastFilter = null;
            //音频 - 相邻，无重复
            foreach (var item in lstAudio)
            {
                item.Convert(this, lastFilter, true, rate);
                lastFilter = item;
            }
            lastFilter = null;
            //默认 - 相邻，无重复
            foreach (var item in lstOther)
            {
                item.Convert(this, lastFilter, false, rate);
                lastFilter = item;
            }
        }
        /// <summary>
        /// 设置Track0的值
        /// </summary>
        /// <param name="inVal"></param>
        /// <param name="outVal"></param>
        public void SetTrack0InOut(int inVal,int outVal)
        {
            // Only the clip In/Out and their nodes change; the source range, length and filters
            // keep their converted values.
            this.NewInVal = inVal;
            this.NewOutVal = outVal;
            this.NewDuration = NewOutVal - NewInVal;

            _inXmlNode.InnerText = NewInVal.ToString();
            _outXmlNode.InnerText = NewOutVal.ToString();
        }
        #endregion
    }
}
