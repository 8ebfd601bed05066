/*
 * Retimes the main track's tractor node after every clip was converted. The tractor's out becomes
 * the latest new end time among the clips, so the list must not be empty. Each transition is
 * repositioned over the repeat frames of its two clips, and each tractor-level filter has its in
 * and out scaled by the rate.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;

namespace MovieMaker.ProjectXmlService.ExportFrameRate
{
    /// <summary>
    /// 主轨道tractor
    /// </summary>
    internal class MainTractorXml
    {
        XmlNode _tractorNode;
        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="tractorNode"></param>
        public MainTractorXml(XmlNode tractorNode)
        {
            _tractorNode = tractorNode;
        }

        /// <summary>
        /// 替换
        /// </summary>
        public void Replace(List<MainTrackProducerPlaylist> lstProducerPlaylist, double rate)
        {
            int iTotalTime = lstProducerPlaylist.Max(t => t.NewEndTime);
            _tractorNode.Attributes["out"].Value = iTotalTime.ToString();

            for(int i=0;i<_tractorNode.ChildNodes.Count;i++)
            {
                XmlNode xmlNode = _tractorNode.ChildNodes[i];
                if (xmlNode.Name == "transition")
                {
                    XmlNode transitionNode = xmlNode;
                    MainTrackProducerPlaylist clipA = null;
                    MainTrackProducerPlaylist clipB = null;
                    FindTransitionClipIndex(transitionNode, lstProducerPlaylist, out clipA, out clipB);
                    // The transition starts where clip B's leading repeat begins and covers both
                    // repeat lengths. Example: clip B at new begin 100 with RepeatA 10, and clip A
                    // with RepeatB 12, give in 90 and out 111, a span of 22 frames.
                    int iIn = clipB.NewBeginTime - clipB.RepeatA;
                    int iRepeat = clipB.RepeatA + clipA.RepeatB - 1;
                    int iOut = iIn + iRepeat;
                    transitionNode.Attributes["in"].Value = iIn.ToString();
                    transitionNode.Attributes["out"].Value = iOut.ToString();
                }
                else if(xmlNode.Name == "filter")
                {
                    XmlNode filterNode = xmlNode;
                    if (filterNode.Attributes["in"] != null)
                    {
                        int iIn = Int32.Parse(filterNode.Attributes["in"].Value);
                        filterNode.Attributes["in"].Value = CalcHelper.CalcValue(iIn, rate).ToString();
                    }

                    if (filterNode.Attributes["out"] != null)
                    {
                        int iOut = Int32.Parse(filterNode.Attributes["out"].Value);
                        filterNode.Attributes["out"].Value = CalcHelper.CalcValue(iOut, rate).ToString();
                    }
                }
            }
        }

        /// <summary>
        /// 查找过渡片段坐标
        /// </summary>
        /// <param name="transition"></param>
        /// <param name="trackList"></param>
        /// <param name="clipA"></param>
        /// <param name="clipB"></param>
        private void FindTransitionClipIndex(XmlNode transition, List<MainTrackProducerPlaylist> trackList, out MainTrackProducerPlaylist clipA, out MainTrackProducerPlaylist clipB)
        {
            // Each child of the transition must have a name attribute. a_track and b_track hold
            // indexes into the clip list, so the list order must match the track order. If either
            // index is absent, that clip stays null.
            clipA = null;
            clipB = null;
            
            foreach (XmlNode child in transition.ChildNodes)
            {
                string strName = child.Attributes["name"].Value;
                if (strName == "a_track")
                {
                    int index = Int32.Parse(child.InnerText);
                    clipA = trackList[index];
                }
                else if (strName == "b_track")
                {
                    int index = Int32.Parse(child.InnerText);
                    clipB = trackList[index];
                }
            }
        }
    }
}
