/*
 * Retimes the main video track for a new frame rate. Replace walks the clips in order and gives
 * each a running original and new begin time, so clips stay back to back after rounding. It then
 * sets the main and interface tractors' out to the new total length minus one and rescales
 * transition geometry keyframes. Last, MainTractorXml retimes transitions and filters from the
 * clips' new values. SetMaintractor, SetInterfaceTractor and AddTractor must all be called before
 * Replace, which dereferences all three.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Xml;

namespace MovieMaker.ProjectXmlService.ExportFrameRate
{
    /// <summary>
    /// 主轨道的ProducerPlaylist
    /// </summary>
    internal class MainTrack
    {
        private double _rate;
        private List<MainTrackProducerPlaylist> _lstProducerPlaylist;
        private MainTractorXml _tractorXml;
        private XmlNode _maintractor;
        private XmlNode _interfaceTractor;

        //紧凑式导出帧率 主轨道开始时间与结束时间要保持一致
        private int _beginTime;//原始的时间
        private int _newBeginTime;//新的时间

        internal List<MainTrackProducerPlaylist> ProducerPlaylist
        {
            get { return _lstProducerPlaylist; }
        }

        /// <summary>
        /// 构造函数
        /// </summary>
        public MainTrack()
        {
            _lstProducerPlaylist = new List<MainTrackProducerPlaylist>();
        }

        /// <summary>
        /// 添加producer与playlist
        /// </summary>
        /// <param name="producerPlaylist"></param>
        public void Add(MainTrackProducerPlaylist producerPlaylist)
        {
            _lstProducerPlaylist.Add(producerPlaylist);
        }

        /// <summary>
        /// 添加tractor
        /// </summary>
        /// <param name="tractorXml"></param>
        public void AddTractor(MainTractorXml tractorXml)
        {
            _tractorXml = tractorXml;
        }

        /// <summary>
        /// 设置总轨道
        /// </summary>
        /// <param name="maintractor"></param>
        public void SetMaintractor(XmlNode maintractor)
        {
            _maintractor = maintractor;
        }

        /// <summary>
        /// 设置接口轨道
        /// </summary>
        /// <param name="interfaceTractor"></param>
        public void SetInterfaceTractor(XmlNode interfaceTractor)
        {
            _interfaceTractor = interfaceTractor;
        }

        /// <summary>
        /// 替换
        /// </summary>
        public void Replace(double rate)
        {
            _rate = rate;
            for (int i = 0; i < _lstProducerPlaylist.Count; i++)
            {
                MainTrackProducerPlaylist playlist = _lstProducerPlaylist[i];
                //在此处修改最后一个输出帧 使所有轨道的开始与结束时间保持一致
                if (i == _lstProducerPlaylist.Count - 1)
                {
                    // Only the last clip is revised. The lambda reads _beginTime and _newBeginTime
                    // when it is invoked inside Replace, before this clip's durations are added,
                    // and playlist.Duration is already set by then. It stretches the new out so
                    // the new total matches the scaled original total. Example at rate 0.5: begin
                    // 200, new begin 98 and clip 0-99 give a target of 150. The converted clip
                    // 0-50 would end at 149, so the out becomes 51. If fewer than 3 frames would
                    // remain, the out is left as it is.
                    playlist.SetReviseFunc((iIn,iOut) =>
                    {
                        int iTotalTime = CalcHelper.CalcValue(_beginTime + playlist.Duration, _rate);
                        int iNewTotalTime = _newBeginTime + (iOut - iIn + 1);
                        int iDiff = iTotalTime - iNewTotalTime;
                        int iNewOut = iOut + iDiff;
                        if (iNewOut - iIn + 1 < 3)
                        {
                            iNewOut = iOut;
                        }
                        return iNewOut;
                    });
                }
                playlist.Replace(_beginTime, _newBeginTime, _rate);
                // Advancing only after Replace makes each clip start where the previous one ended
                // in both time bases, starting from the field defaults of zero.
                _beginTime += playlist.Duration;
                _newBeginTime += playlist.NewDuration;
            }

            _maintractor.Attributes["out"].Value = (_newBeginTime - 1).ToString();
            _interfaceTractor.Attributes["out"].Value = (_newBeginTime - 1).ToString();

            ReplaceTransition();
            _tractorXml.Replace(_lstProducerPlaylist, _rate);
        }

        /// <summary>
        /// Only transitions directly under the main tractor are handled, and within them only
        /// children named geometry.
        /// </summary>
        private void ReplaceTransition()
        {
            foreach (XmlNode child in _maintractor.ChildNodes)
            {
                if (child.Name == "transition")
                {
                    foreach (XmlNode transitionChild in child.ChildNodes)
                    {
                        if (transitionChild.Attributes["name"] != null && transitionChild.Attributes["name"].Value == "geometry")
                        {
                            ReplaceGeometry(transitionChild);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Rewrites the keys of a "key=value;..." keyframe list. A key of -1 is kept. A key
        /// directly after the previous original key stays directly after the previous new key, and
        /// any other key is scaled. At rate 0.5, "0=a;1=b;50=c;51=d" becomes "0=a;1=b;25=c;26=d". A
        /// non-integer key copies its item unchanged and sets both counters to 0, the value
        /// TryParse leaves.
        /// </summary>
        private void ReplaceGeometry(XmlNode node )
        {
            StringBuilder sb = new StringBuilder();
            string[] strArr = node.InnerText.Split(new char[]{';'});
            int iT = 0;
            int iNewT = 0;
            foreach (string item in strArr)
            {
                if (sb.Length > 0)
                {
                    sb.Append(';');
                }

                string[] itemArr = item.Split(new char[]{'='});
                int iIndex;
                if (!int.TryParse(itemArr[0], out iIndex))
                {
                    iT = iIndex;
                    iNewT = iIndex;
                    sb.Append(item);
                }
                else
                { 
                    string strValue = itemArr[1];
                    if (iIndex != -1)
                    {
                        if (iT + 1 == iIndex)
                        {
                            iT = iIndex;
                            iIndex = iNewT + 1;
                        }
                        else
                        {
                            iT = iIndex;
                            iIndex = CalcHelper.CalcValue(iIndex, _rate);
                        }
                        iNewT = iIndex;
                    }
                    
                    sb.Append(iIndex).Append("=").Append(strValue);
                }
            }

            node.InnerText = sb.ToString();
        }
    }
}
