/*
 * Holds the producer, playlist and fade/volume filters of one text-animation audio clip. Its
 * playlist id and its timeline begin and end frames are worked out from the playlist on first
 * read. AudioFilter is a plain holder for a filter node and its in/out frames.
 */
using System;
using System.Xml;

namespace MovieMaker.ProjectXmlService.TrimAudioToVideo
{
    /// <summary>
    /// 文字动画音频类
    /// </summary>
    internal class TextAnimationAudioXml
    {
        private string _id;
        /// <summary>
        /// playlist的id
        /// </summary>
        public string ID
        {
            get
            {
                // A playlist without an id leaves _id null, so every read repeats the lookup and
                // returns null.
                if (String.IsNullOrEmpty(_id))
                {
                    FindPlaylistID();
                }
                return _id;
            }
        }

        /// <summary>
        /// producer节点
        /// </summary>
        public XmlNode Producer;
        /// <summary>
        /// playlist节点
        /// </summary>
        public XmlNode Playlist;

        /// <summary>
        /// 淡入音频
        /// </summary>
        public AudioFilter AudioFadein;
        /// <summary>
        /// 淡出音频
        /// </summary>
        public AudioFilter AudioFadeout;
        /// <summary>
        /// 音量
        /// </summary>
        public AudioFilter AudioVolume;

        private int? _beginTime;

        /// <summary>
        /// 开始时间
        /// </summary>
        public int BeginTime
        {
            get
            {
                // BeginTime and EndTime are computed together, so the first read of either fills
                // both. Playlist must be set before then.
                if (!_beginTime.HasValue)
                {
                    FindBeginEndTime();
                }
                return _beginTime.Value;
            }
        }

        private int? _endTime;

        /// <summary>
        /// 结束时间
        /// </summary>
        public int EndTime
        {
            get
            {
                if (!_endTime.HasValue)
                {
                    FindBeginEndTime();
                }
                return _endTime.Value;
            }
        }

        /// <summary>
        /// 搜寻开始时间与结束时间
        /// </summary>
        private void FindBeginEndTime()
        {
            _beginTime = 0;//开始时间
            int iDuration = 0;//时长
            // The begin time is the length of the last blank, and entries with producer and out
            // attributes add their inclusive lengths. Example: a blank of 30 with entries 0-9 and
            // 20-39 gives begin 30 and end 30 + 30 - 1 = 59.
            foreach (XmlNode child in Playlist)
            {
                //空节点
                if (child.Name == "blank" && child.Attributes["length"] != null)
                {
                    _beginTime = Int32.Parse(child.Attributes["length"].Value);
                }
                else if (child.Name == "entry" && child.Attributes["producer"] != null && child.Attributes["out"] != null)
                {
                    int iIn = 0;
                    int iOut = 0;
                    iIn = Int32.Parse(child.Attributes["in"].Value);
                    iOut = Int32.Parse(child.Attributes["out"].Value);
                    iDuration += iOut - iIn + 1;
                }
            }
            // With no entries, the end lands one frame before the begin time.
            _endTime = _beginTime + iDuration - 1;
        }

        /// <summary>
        /// 查找playlist id
        /// </summary>
        private void FindPlaylistID()
        {
            if (Playlist != null && Playlist.Attributes["id"] != null)
            {
                _id = Playlist.Attributes["id"].Value;
            }
        }
    }
    /// <summary>
    /// 文字动画音频filter类
    /// </summary>
    internal class AudioFilter
    {
        /// <summary>
        /// 开始时间
        /// </summary>
        public int In;
        /// <summary>
        /// 结束时间
        /// </summary>
        public int Out;
        /// <summary>
        /// filter节点
        /// </summary>
        public XmlNode Filter;
    }
}
