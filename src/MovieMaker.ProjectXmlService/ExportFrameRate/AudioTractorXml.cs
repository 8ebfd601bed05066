/*
 * Retimes the fade and volume filters attached to one audio track's tractor after its clips were
 * converted. Replace sets the tractor's out to the supplied end time and wraps each filter child.
 * It then pairs each clip with its filters by comparing against the clip's original begin and end
 * times. Finally it rewrites those filters from the clip's new times. The clips must already be
 * converted, since only their NewBeginTime and NewEndTime give the new positions.
 */
using System;
using System.Collections.Generic;
using System.Xml;

namespace MovieMaker.ProjectXmlService.ExportFrameRate
{
    internal class AudioTractorXml
    {
        private double _rate;


        private List<AudioProducerAndFilter> _lstAudioProducerAndFilter = new List<AudioProducerAndFilter>();

        private XmlNode _tractorNode;

        /// <summary>
        /// 构造函数
        /// </summary>
        public AudioTractorXml(XmlNode tractorNode)
        {
            _tractorNode = tractorNode;
        }

        /// <summary>
        /// Only direct filter children of the tractor are collected. Their original in/out values
        /// are captured here, before ReplaceFilter changes any attribute.
        /// </summary>
        private void FindAudioFilter(List<AudioTractorFilter> lstAudioFilter)
        {
            foreach (XmlNode child in _tractorNode.ChildNodes)
            {
                if (child.Name == "filter")
                {
                    lstAudioFilter.Add(new AudioTractorFilter(child));
                }
            }
        }


        /// <summary>
        /// 替换
        /// </summary>
        public void Replace(List<AudioProducerPlaylist> lstProducerPlaylist, int endTime, double rate)
        {
            _rate = rate;
            if (_tractorNode.Attributes["out"] != null)
            {
                _tractorNode.Attributes["out"].Value = endTime.ToString();
            }
            List<AudioTractorFilter> lstAudioFilter = new List<AudioTractorFilter>();
            FindAudioFilter(lstAudioFilter);

            FindAudioProducerAndFilter(lstProducerPlaylist, lstAudioFilter);

            ReplaceFilter();
        }

        private void FindAudioProducerAndFilter(List<AudioProducerPlaylist> lstProducerPlaylist, List<AudioTractorFilter> lstAudioFilter)
        {
            foreach (AudioProducerPlaylist playlist in lstProducerPlaylist)
            {
                // A fade-in starts at the clip's original begin time and has both gain and end
                // properties, with gain "0". A fade-out ends at the original end time and has both
                // properties, with end "0". Find returns the first match or null.
                AudioTractorFilter fadeIn = lstAudioFilter.Find(t => t.In == playlist.BeginTime && t.Property.ContainsKey("gain") && t.Property.ContainsKey("end") && t.Property["gain"] == "0");
                AudioTractorFilter fadeOut = lstAudioFilter.Find(t => t.Out == playlist.EndTime && t.Property.ContainsKey("gain") && t.Property.ContainsKey("end") && t.Property["end"] == "0");

                // A volume filter has gain but no end property and lies wholly inside the clip's
                // original span. A filter without out never matches, because a comparison with a
                // null int? is false.
                AudioTractorFilter volume = lstAudioFilter.Find(t => playlist.BeginTime <= t.In && playlist.EndTime >= t.Out && t.Property.ContainsKey("gain") && !t.Property.ContainsKey("end"));


                _lstAudioProducerAndFilter.Add(new AudioProducerAndFilter(playlist, fadeIn, fadeOut, volume));
            }
        }

        /// <summary>
        /// 替换filter
        /// </summary>
        private void ReplaceFilter()
        {
            foreach (AudioProducerAndFilter audio in _lstAudioProducerAndFilter)
            {
                AudioProducerPlaylist ppItem = audio.Playlist;
                int iNewBeginTime = ppItem.NewBeginTime;
                int iNewEndTime = ppItem.NewEndTime;

                // The cursor holds the new last frame of the previous segment in the fade-in,
                // volume, fade-out chain, and stays null while no segment was shortened. Example
                // at rate 0.5, for a clip at 100-399 that now sits at 50-199: a fade-in at 100-159
                // (60 frames) becomes 50-79. A volume at 160-339 (180 frames) starts at 79 and
                // runs 90 frames to 168. The fade-out then runs 168-199.
                int? iFadeOutNewIn = null;
                if (audio.Fadein != null)
                {
                    if (audio.Fadein.Filter.Attributes["in"] != null)
                    {
                        audio.Fadein.Filter.Attributes["in"].Value = iNewBeginTime.ToString();
                    }
                    // A fade-in covering the whole clip simply takes the new end. A shorter one
                    // keeps its length, scaled by the rate, measured from the new begin.
                    if (audio.Fadein.Out == ppItem.EndTime)
                    {
                        audio.Fadein.Filter.Attributes["out"].Value = iNewEndTime.ToString();
                    }
                    else
                    {
                        int iNewDuration = CalcHelper.CalcValue((int)audio.Fadein.Duration, _rate);
                        iFadeOutNewIn = iNewBeginTime + iNewDuration - 1;
                        audio.Fadein.Filter.Attributes["out"].Value = iFadeOutNewIn.ToString();
                    }
                }

                if (audio.Volume != null)
                {
                    // The volume starts at the new begin if it started with the clip. Otherwise it
                    // starts at the cursor left by the fade-in, and failing that at its own scaled
                    // in value.
                    if (audio.Volume.In == ppItem.BeginTime)
                    {
                        if (audio.Volume.Filter.Attributes["in"] != null)
                        {
                            audio.Volume.Filter.Attributes["in"].Value = iNewBeginTime.ToString();
                        }
                    }
                    else if (iFadeOutNewIn != null)
                    {
                        if (audio.Volume.Filter.Attributes["in"] != null)
                        {
                            audio.Volume.Filter.Attributes["in"].Value = iFadeOutNewIn.ToString();
                        }
                    }
                    else
                    {
                        int iVolumeIn = Int32.Parse(audio.Volume.Filter.Attributes["in"].Value);
                        iVolumeIn = CalcHelper.CalcValue(iVolumeIn, _rate);
                        audio.Volume.Filter.Attributes["in"].Value = iVolumeIn.ToString();
                    }

                    if (audio.Volume.Out == ppItem.EndTime)
                    {
                        audio.Volume.Filter.Attributes["out"].Value = iNewEndTime.ToString();
                    }
                    else
                    {
                        // A volume ending before the clip end is laid out from its start with its
                        // scaled length. The cursor then moves to its new last frame, ready for
                        // the fade-out.
                        int iNewDuration = CalcHelper.CalcValue((int)audio.Volume.Duration, _rate);
                        if (iFadeOutNewIn != null)
                        {
                            iFadeOutNewIn = iFadeOutNewIn + iNewDuration - 1;
                        }
                        else
                        {
                            int iNewVolumeIn = Int32.Parse(audio.Volume.Filter.Attributes["in"].Value);
                            iFadeOutNewIn = iNewVolumeIn + iNewDuration - 1;
                        }
                        audio.Volume.Filter.Attributes["out"].Value = iFadeOutNewIn.ToString();
                    }
                }

                if (audio.Fadeout != null)
                {
                    // The fade-out start follows the same order of cases as the volume start,
                    // using the volume's cursor when a volume exists. Its out always becomes the
                    // clip's new end.
                    if (audio.Fadeout.In == ppItem.BeginTime)
                    {
                        if (audio.Fadeout.Filter.Attributes["in"] != null)
                        {
                            audio.Fadeout.Filter.Attributes["in"].Value = iNewBeginTime.ToString();
                        }
                    }
                    else if (audio.Volume != null)
                    {
                        if (audio.Fadeout.Filter.Attributes["in"] != null)
                        {
                            audio.Fadeout.Filter.Attributes["in"].Value = iFadeOutNewIn.ToString();
                        }
                    }
                    else
                    {
                        int iFadeOutIn = Int32.Parse(audio.Fadeout.Filter.Attributes["in"].Value);
                        iFadeOutIn = CalcHelper.CalcValue(iFadeOutIn, _rate);
                        if (audio.Fadeout.Filter.Attributes["in"] != null)
                        {
                            audio.Fadeout.Filter.Attributes["in"].Value = iFadeOutIn.ToString();
                        }
                    }

                    audio.Fadeout.Filter.Attributes["out"].Value = ppItem.NewEndTime.ToString();
                }
            }
        }
    }
}
