/*
 * Shortens audio and text animation so a project does not run past the end of its main video
 * track. Init resets the node fields, loads the file and walks the children of mlt once, expecting
 * each tractor to be preceded by its producer/playlist pairs. From that walk it finds the main
 * media (skipping a default.png placeholder), each text tractor, the AudioTrack0 tractor and its
 * filters, then computes the media and audio lengths. CanTrimAudioToVideo only compares those
 * lengths, while TrimAudioToVideo cuts or removes everything past the media end and saves.
 */
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Xml;
using MovieMaker.Common.Utls;

namespace MovieMaker.ProjectXmlService.TrimAudioToVideo
{
    internal class TrimPlaceholderAudioVideo
    {
        string _xmlFile;
        XmlDocument _doc;
        XmlNode _mltNode;
        /// <summary>
        /// The real media pair for Track0; it is null when the only media found is the placeholder.
        /// </summary>
        XmlNode _mediaProducer;
        XmlNode _mediaPlaylist;
        /// <summary>
        /// Set only when the Track0 producer's resource is the default.png placeholder;
        /// TrimOrDeleteMedia does nothing otherwise.
        /// </summary>
        XmlNode _placeholderProducer;
        XmlNode _placeholderPlaylist;
        XmlNode _mediaTractor;
        List<TextAnimationAudioTractor> _lstTextAnimation;
        /// <summary>
        /// Holds the producer/playlist pairs and filters of the AudioTrack0 tractor.
        /// </summary>
        TextAnimationAudioTractor _audio;
        XmlNode _maintractor;
        XmlNode _interfaceTractor;
        /// <summary>
        /// The trim point; CalcMaxTime sets it equal to _mediaMaxTime.
        /// </summary>
        int _maxTime;
        int _mediaMaxTime;
        /// <summary>
        /// The audio tractor's out value, or 0 when no audio pairs were found.
        /// </summary>
        int _audioMaxTime;
        public TrimPlaceholderAudioVideo()
        {

        }

        private void LoadDocument()
        {
            _doc = new XmlDocument();
            _doc.Load(_xmlFile);
            _mltNode = _doc.SelectSingleNode("mlt");
        }

        /// <summary>
        /// The file is rewritten even when no trimming was needed.
        /// </summary>
        public void TrimAudioToVideo(string xmlFile)
        {
            Init(xmlFile);
            TrimOrDeleteMediaAudio();
            _doc.Save(xmlFile);
        }
        public bool CanTrimAudioToVideo(string xmlFile, out int maxTime)
        {
            Init(xmlFile);
            // The file is deleted right after loading; the decision below uses only the lengths
            // Init computed.
            File.Delete(xmlFile);
            maxTime = _mediaMaxTime;
            // Example: media 250 and audio 300 give true; media 300 and audio 300 give false, as
            // does a media length of 0.
            if (maxTime == 0)
            {
                return false;
            }
            if (maxTime >= _audioMaxTime)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Every node field is reset before loading, so a file without, say, a placeholder does not
        /// keep the previous file's nodes.
        /// </summary>
        private void Init(string xmlFile)
        {
            _mediaProducer = null;
            _mediaPlaylist = null;

            _placeholderProducer = null;
            _placeholderPlaylist = null;

            _mediaTractor = null;
            _maintractor = null;
            _interfaceTractor = null;
            _lstTextAnimation = new List<TextAnimationAudioTractor>();
            _audio = new TextAnimationAudioTractor();
            _xmlFile = xmlFile;
            LoadDocument();
            ForeachMltNode(_mltNode);
            CalcMaxTime();
        }

        /// <summary>
        /// Relies on document order: index holds the position of the last Track0, text or
        /// TrackTransition tractor. The pairs of the next text tractor, or of AudioTrack0, are
        /// therefore the children between that position and the tractor itself. Example: Track0 at
        /// 2, pairs at 3–6, Track1 at 7, audio pairs at 8–9 and AudioTrack0 at 10. Track1 then
        /// scans 3–6 and the audio scans 8–9.
        /// </summary>
        private void ForeachMltNode(XmlNode mltNode)
        {
            int index = 0;
            for (int i = 0; i < mltNode.ChildNodes.Count; i++)
            {
                XmlNode xmlNode = mltNode.ChildNodes[i];
                if (xmlNode.Name == "tractor")
                {
                    // Every tractor is assumed to have an id attribute; one without it throws.
                    string id = xmlNode.Attributes["id"].Value;

                    if (id == "Track0")
                    {
                        FindMediaProducer(mltNode, i);
                        index = i;
                    }
                    else if (id.StartsWith("Track") && id != "TrackTransition")
                    {
                        FindTextAnimationProducer(mltNode, index + 1, i);
                        index = i;
                    }
                    else if (id == "TrackTransition")
                    {
                        index = i;
                    }
                    else if (id == "AudioTrack0")
                    {
                        FindAudioProducer(mltNode, index + 1, i);
                    }
                    else if (id == "maintractor")
                    {
                        _maintractor = xmlNode;
                    }
                    else if (id == "interface_tractor")
                    {
                        _interfaceTractor = xmlNode;
                    }
                }
            }
        }

        /// <summary>
        /// Assumes the Track0 tractor is directly preceded by its playlist, and that playlist by
        /// its producer. When the producer's resource property is the placeholder image, that pair
        /// becomes the placeholder and the real media pair is taken from two positions further
        /// back. Example: with Track0 at 6, the placeholder producer is at 4 and its playlist at 5,
        /// so the media producer is at 2 and its playlist at 3. With Track0 at 3, index - 4 is
        /// negative and the media stays null.
        /// </summary>
        private void FindMediaProducer(XmlNode mltNode, int index)
        {
            _mediaTractor = mltNode.ChildNodes[index];
            _mediaPlaylist = mltNode.ChildNodes[index - 1];
            _mediaProducer = mltNode.ChildNodes[index - 2];

            foreach (XmlNode xmlNode in _mediaProducer.ChildNodes)
            {
                if (xmlNode.Attributes["name"] != null)
                {
                    if (xmlNode.Attributes["name"].Value != "resource")
                    {
                        continue;
                    }
                    // Backslashes become forward slashes on both sides, so the comparison doesn't
                    // depend on separator style.
                    string resourcePath = xmlNode.InnerText.Replace("\\", "/");
                    string placeholderPath = Path.Combine(PathUtils.ImagesAppPath, "default.png").Replace("\\", "/");
                    if (resourcePath != placeholderPath)
                    {
                        // Only the first resource property is checked; a real resource ends the
                        // search and keeps the pair as media.
                        break;
                    }
                    _placeholderPlaylist = mltNode.ChildNodes[index - 1];
                    _placeholderProducer = mltNode.ChildNodes[index - 2];

                    _mediaPlaylist = null;
                    _mediaProducer = null;

                    if (index - 4 < 0)
                    {
                        break;
                    }
                    _mediaPlaylist = mltNode.ChildNodes[index - 3];
                    _mediaProducer = mltNode.ChildNodes[index - 4];

                    break;
                }
            }
        }

        /// <summary>
        /// Walks the children from start up to, but not including, end. Each non-playlist node is
        /// taken as a producer and the node after it as its playlist, and both are skipped. A
        /// playlist found where a producer is expected is skipped on its own. Example: start 3 and
        /// end 7 over producer, playlist, producer, playlist yield the pairs (3,4) and (5,6).
        /// </summary>
        private void FindTextAnimationProducer(XmlNode mltNode, int start, int end)
        {
            TextAnimationAudioTractor audioTractor = new TextAnimationAudioTractor();
            _lstTextAnimation.Add(audioTractor);
            XmlNode tractor = mltNode.ChildNodes[end];
            audioTractor.Tractor = tractor;
            int index = start;
            while (index < end)
            {
                XmlNode producer = mltNode.ChildNodes[index];
                index++;
                if (producer.Name == "playlist")
                {
                    continue;
                }
                XmlNode playlist = mltNode.ChildNodes[index];
                audioTractor.ProducerPlaylist.Add(
                    new TextAnimationAudioXml() { Producer = producer, Playlist = playlist });
                index++;
            }
        }

        /// <summary>
        /// Uses the same pairing as FindTextAnimationProducer but fills the single _audio holder.
        /// Filters are read afterwards because they are matched against these pairs.
        /// </summary>
        private void FindAudioProducer(XmlNode mltNode, int start, int end)
        {
            _audio.Tractor = mltNode.ChildNodes[end];
            int index = start;
            while (index < end)
            {
                XmlNode producer = mltNode.ChildNodes[index];
                index++;
                if (producer.Name == "playlist")
                {
                    continue;
                }

                XmlNode playlist = mltNode.ChildNodes[index];
                _audio.ProducerPlaylist.Add(
                    new TextAnimationAudioXml() { Producer = producer, Playlist = playlist });
                index++;
            }
            FindAudioFilter();
        }

        /// <summary>
        /// Assigns each filter child of the audio tractor that has id and out attributes to one
        /// pair. Consecutive filters form a group keyed by the in value of the group's first
        /// filter. The group attaches to the pair whose BeginTime equals that value. It closes once
        /// a filter's out equals some pair's EndTime, or when no pair matches.
        /// </summary>
        private void FindAudioFilter()
        {
            int beginTime = -1;
            foreach (XmlNode node in _audio.Tractor.ChildNodes)
            {
                if (node.Name != "filter")
                {
                    continue;
                }
                if (node.Attributes["id"] == null
                    || node.Attributes["out"] == null)
                {
                    continue;
                }
                int iIn = 0;
                int iOut = 0;
                if (node.Attributes["in"] != null)
                {
                    int.TryParse(node.Attributes["in"].Value, out iIn);
                }
                int.TryParse(node.Attributes["out"].Value, out iOut);
                if (beginTime == -1)
                {
                    beginTime = iIn;
                }
                bool isFadeIn = false;
                bool isFadeOut = false;
                bool isVolume = false;
                // start holds the gain value and end holds the end value; -1 means that property
                // was not present.
                double start = -1;
                double end = -1;
                foreach (XmlNode xmlNode in node.ChildNodes)
                {
                    // Each child of a filter is assumed to have a name attribute.
                    string xmlName = xmlNode.Attributes["name"].Value;
                    if (xmlName == "end")
                    {
                        end = double.Parse(xmlNode.InnerText, CultureInfo.InvariantCulture);
                    }
                    if (xmlName == "gain")
                    {
                        start = double.Parse(xmlNode.InnerText, CultureInfo.InvariantCulture);
                    }
                }

                // A gain of 0 with an end means fade in. A gain of 0 or more with an end of 0
                // means fade out. A gain with no end means volume. When gain and end are both 0,
                // fade in wins because it is checked first below.
                if (start == 0 && end >= 0)
                {
                    isFadeIn = true;
                }
                if (start >= 0 && end == 0)
                {
                    isFadeOut = true;
                }
                if (start >= 0 && end == -1)
                {
                    isVolume = true;
                }

                // Example: filters (in 0, out 24, fade in) and then (in 0, out 199, volume) both
                // attach to the pair beginning at 0. If a pair ends at 199, the group closes, and
                // the next filter's in, say 200, starts a new group.
                TextAnimationAudioXml audioXml = _audio.ProducerPlaylist.Find(t => t.BeginTime == beginTime);
                if (audioXml != null)
                {
                    AudioFilter filter = new AudioFilter { In = iIn, Out = iOut, Filter = node };
                    if (isFadeIn)
                    {
                        audioXml.AudioFadein = filter;
                    }
                    else if (isFadeOut)
                    {
                        audioXml.AudioFadeout = filter;
                    }
                    else if (isVolume)
                    {
                        audioXml.AudioVolume = filter;
                    }
                    if (_audio.ProducerPlaylist.Find(t => t.EndTime == iOut) != null)
                    {
                        beginTime = -1;
                    }
                }
                else
                {
                    beginTime = -1;
                }
            }
        }

        /// <summary>
        /// _maxTime is always the media length here. The audio length comes from the tractor's out
        /// attribute rather than from summing the pairs.
        /// </summary>
        void CalcMaxTime()
        {
            _mediaMaxTime = GetMainPlaylistEndTime(_mediaPlaylist, _mediaProducer);

            _audioMaxTime = _audio.ProducerPlaylist.Count > 0 ? int.Parse(_audio.Tractor.Attributes["out"].Value) : 0;

            _maxTime = _mediaMaxTime;
        }

        /// <summary>
        /// The start offset is the length of the first blank in the playlist. Each entry with in
        /// and out then adds out - in, plus its repeat value. Example: a blank of 10 and entries
        /// 0–49 and 100–199 give 10 + 49 + 99 = 158. A null playlist gives 0.
        /// </summary>
        private int GetMainPlaylistEndTime(XmlNode playlist, XmlNode producer)
        {
            int currTime = 0;

            if (playlist != null)
            {
                foreach (XmlNode play in playlist.ChildNodes)
                {
                    if (play.Name == "blank")
                    {
                        currTime = int.Parse(play.Attributes["length"].Value);
                        break;
                    }
                }
                foreach (XmlNode entry in playlist.ChildNodes)
                {
                    if (entry.Name == "entry" && entry.Attributes["in"] != null && entry.Attributes["out"] != null)
                    {
                        currTime += int.Parse(entry.Attributes["out"].Value) - int.Parse(entry.Attributes["in"].Value);
                        if (entry.Attributes["repeat"] != null)
                        {
                            currTime += int.Parse(entry.Attributes["repeat"].Value);
                        }
                    }
                }
            }

            return currTime;
        }

        /// <summary>
        /// Nothing changes when the media length is 0 or the audio ends at or before it.
        /// </summary>
        void TrimOrDeleteMediaAudio()
        {
            if (_maxTime == 0)
            {
                return;
            }
            if (_audioMaxTime > _maxTime)
            {
                TrimOrDeleteMedia();
                TrimOrDeleteTextAnimation();
                TrimOrDeleteAudio();
            }
        }

        /// <summary>
        /// Runs only when a placeholder was found. It removes the placeholder pair from mlt and the
        /// Track0 track that refers to the placeholder playlist's id. It then sets the out of
        /// Track0, maintractor and interface_tractor to the media end.
        /// </summary>
        void TrimOrDeleteMedia()
        {
            if (_placeholderPlaylist != null)
            {
                // Tracks name their playlist through the producer attribute, so the map is keyed
                // by that value and looked up with the playlist's id.
                Dictionary<string, XmlNode> dictionary = new Dictionary<string, XmlNode>();
                foreach (XmlNode node in _mediaTractor.ChildNodes)
                {
                    if (node.Name == "track" && node.Attributes["producer"] != null)
                    {
                        string producerId = node.Attributes["producer"].Value;
                        dictionary[producerId] = node;
                    }
                }

                string placeholderId = _placeholderPlaylist.Attributes["id"].Value;

                _mltNode.RemoveChild(_placeholderPlaylist);
                _mltNode.RemoveChild(_placeholderProducer);

                if (dictionary.TryGetValue(placeholderId, out XmlNode xml))
                {
                    _mediaTractor.RemoveChild(xml);
                }

                _mediaTractor.Attributes["out"].Value = _maxTime.ToString();
                _maintractor.Attributes["out"].Value = _maxTime.ToString();
                _interfaceTractor.Attributes["out"].Value = _maxTime.ToString();
            }
        }

        /// <summary>
        /// For each text tractor, pairs that begin at or after the media end are removed along with
        /// their tracks. A pair that runs across the end has its producer and playlist entries cut
        /// back. The tractor's out is set only if something changed.
        /// </summary>
        private void TrimOrDeleteTextAnimation()
        {
            if (_audioMaxTime > _maxTime)
            {
                foreach (TextAnimationAudioTractor textAnimation in _lstTextAnimation)
                {
                    bool result = false;
                    List<XmlNode> trackRemoves = new List<XmlNode>();
                    Dictionary<string, XmlNode> dictionary = new Dictionary<string, XmlNode>();
                    foreach (XmlNode node in textAnimation.Tractor.ChildNodes)
                    {
                        if (node.Name == "track" && node.Attributes["producer"] != null)
                        {
                            string producerId = node.Attributes["producer"].Value;
                            dictionary[producerId] = node;
                        }
                    }

                    foreach (TextAnimationAudioXml pp in textAnimation.ProducerPlaylist)
                    {
                        int beginTime = pp.BeginTime;
                        if (beginTime >= _maxTime)
                        {
                            _mltNode.RemoveChild(pp.Playlist);
                            _mltNode.RemoveChild(pp.Producer);
                            result = true;
                            if (dictionary.TryGetValue(pp.ID, out XmlNode track))
                            {
                                trackRemoves.Add(track);
                            }
                        }
                        else if (beginTime < _maxTime && pp.EndTime > _maxTime)
                        {
                            // trim is negative. Example: a media end of 250 and a pair end of 300
                            // give -50, which TrimProducer adds to the producer's Out and length.
                            int end = _maxTime;
                            int trim = end - pp.EndTime;
                            TrimProducer(pp.Producer, trim);
                            TrimOrDeleteTextAnimationProducer(pp, end);
                            result = true;
                        }
                    }
                    if (result)
                    {
                        textAnimation.Tractor.Attributes["out"].Value = _maxTime.ToString();
                        // Tracks are removed after the loop, once every pair has been checked.
                        foreach (XmlNode node in trackRemoves)
                        {
                            textAnimation.Tractor.RemoveChild(node);
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Walks the playlist entries in order, keeping a running start position that begins at the
        /// pair's BeginTime. Each entry counts as out - in + 1 long. The entry that crosses endTime
        /// has its out cut so it ends there, and entries that start after endTime are removed.
        /// Example: begin 80, end 100 and an entry 0–39 of length 40 give out = 100 - 80 + 0 = 20.
        /// The running start becomes 120, so the next entry is removed.
        /// </summary>
        private void TrimOrDeleteTextAnimationProducer(TextAnimationAudioXml producerPlaylist, int endTime)
        {
            List<XmlNode> entryRemoves = new List<XmlNode>();

            int beginTime = producerPlaylist.BeginTime;
            foreach (XmlNode node in producerPlaylist.Playlist.ChildNodes)
            {
                if (node.Name != "entry"
                    || node.Attributes["producer"] == null
                    || node.Attributes["in"] == null
                    || node.Attributes["out"] == null
                    )
                {
                    continue;
                }
                if (beginTime > endTime)
                {
                    entryRemoves.Add(node);
                    continue;
                }

                int iIn = 0;
                int iOut = 0;

                int.TryParse(node.Attributes["in"].Value, out iIn);
                int.TryParse(node.Attributes["out"].Value, out iOut);

                int length = iOut - iIn + 1;
                if (beginTime + length > endTime)
                {
                    iOut = endTime - beginTime + iIn;
                    node.Attributes["out"].Value = iOut.ToString();
                }
                beginTime = beginTime + length;
            }

            // Removal waits until the foreach over ChildNodes has finished, since removing nodes
            // from that live list during the loop would disturb the enumeration.
            foreach (XmlNode node in entryRemoves)
            {
                producerPlaylist.Playlist.RemoveChild(node);
            }
        }
        /// <summary>
        /// Works like the text pass, but on the audio tractor. Removed pairs also lose their
        /// filters, and pairs that run across the end have their playlist, producer and filters
        /// cut. The tractor's out is set to the media end unconditionally.
        /// </summary>
        private void TrimOrDeleteAudio()
        {
            if (_audioMaxTime > _maxTime)
            {
                List<XmlNode> trackRemoves = new List<XmlNode>();

                Dictionary<string, XmlNode> dictionary = new Dictionary<string, XmlNode>();
                foreach (XmlNode node in _audio.Tractor.ChildNodes)
                {
                    if (node.Name == "track" && node.Attributes["producer"] != null)
                    {
                        string producerId = node.Attributes["producer"].Value;
                        dictionary[producerId] = node;
                    }
                }

                foreach (TextAnimationAudioXml pp in _audio.ProducerPlaylist)
                {
                    int beginTime = pp.BeginTime;
                    if (beginTime >= _maxTime)
                    {
                        _mltNode.RemoveChild(pp.Playlist);
                        _mltNode.RemoveChild(pp.Producer);

                        if (dictionary.TryGetValue(pp.ID, out XmlNode xml))
                        {
                            trackRemoves.Add(xml);
                        }
                        DeleteAudioFilter(pp);
                    }
                    else if (beginTime < _maxTime && pp.EndTime > _maxTime)
                    {
                        int end = _maxTime;
                        int trim = end - pp.EndTime;
                        TrimAudioPlaylist(pp.Playlist, trim);
                        TrimProducer(pp.Producer, trim);
                        TrimAudioFilter(pp, end);
                    }
                }

                _audio.Tractor.Attributes["out"].Value = _maxTime.ToString();

                foreach (XmlNode node in trackRemoves)
                {
                    _audio.Tractor.RemoveChild(node);
                }
            }
        }

        /// <summary>
        /// Adds sub, a negative trim, to the producer's Out and length properties; values that
        /// don't parse are left alone. Every property child is assumed to have a name attribute.
        /// </summary>
        private void TrimProducer(XmlNode producer, int sub)
        {
            foreach (XmlNode node in producer.ChildNodes)
            {
                if (node.Name == "property")
                {
                    if (node.Attributes["name"].Value == "Out")
                    {
                        int outTime = 0;
                        if (int.TryParse(node.InnerText, out outTime))
                        {
                            node.InnerText = (outTime + sub).ToString();
                        }
                    }
                    if (node.Attributes["name"].Value == "length")
                    {
                        int lengthTime = 0;
                        if (int.TryParse(node.InnerText, out lengthTime))
                        {
                            node.InnerText = (lengthTime + sub).ToString();
                        }
                    }
                }

            }
        }

        /// <summary>
        /// Only the first entry with producer and out attributes is shortened; the loop stops there
        /// whether or not out parses.
        /// </summary>
        private void TrimAudioPlaylist(XmlNode playlist, int sub)
        {
            foreach (XmlNode node in playlist.ChildNodes)
            {
                if (node.Name == "entry"
                    && node.Attributes["producer"] != null
                    && node.Attributes["out"] != null)
                {
                    int outTime = 0;
                    if (!int.TryParse(node.Attributes["out"].Value, out outTime))
                    {
                        break;
                    }
                    node.Attributes["out"].Value = (outTime + sub).ToString();
                    break;
                }
            }
        }

        /// <summary>
        /// Filters are children of the audio tractor, not of mlt, so they are removed from the
        /// tractor.
        /// </summary>
        private void DeleteAudioFilter(TextAnimationAudioXml producerPlaylist)
        {
            if (producerPlaylist.AudioFadein != null)
            {
                _audio.Tractor.RemoveChild(producerPlaylist.AudioFadein.Filter);
            }
            if (producerPlaylist.AudioFadeout != null)
            {
                _audio.Tractor.RemoveChild(producerPlaylist.AudioFadeout.Filter);
            }
            if (producerPlaylist.AudioVolume != null)
            {
                _audio.Tractor.RemoveChild(producerPlaylist.AudioVolume.Filter);
            }
        }

        /// <summary>
        /// Each attached filter is removed when it starts at or after endTime, or has its out
        /// clamped to endTime when it runs past it; filters that end before endTime stay as they
        /// are. Example: with endTime 250, a fade out at 280–299 is removed and a volume filter at
        /// 0–299 gets out 250.
        /// </summary>
        private void TrimAudioFilter(TextAnimationAudioXml producerPlaylist, int endTime)
        {
            if (producerPlaylist.AudioFadein != null)
            {
                if (producerPlaylist.AudioFadein.In >= endTime)
                {
                    _audio.Tractor.RemoveChild(producerPlaylist.AudioFadein.Filter);
                }
                else if (producerPlaylist.AudioFadein.Out > endTime)
                {
                    producerPlaylist.AudioFadein.Filter.Attributes["out"].Value = endTime.ToString();
                }
            }
            if (producerPlaylist.AudioFadeout != null)
            {
                if (producerPlaylist.AudioFadeout.In >= endTime)
                {
                    _audio.Tractor.RemoveChild(producerPlaylist.AudioFadeout.Filter);
                }
                else if (producerPlaylist.AudioFadeout.Out > endTime)
                {
                    producerPlaylist.AudioFadeout.Filter.Attributes["out"].Value = endTime.ToString();
                }
            }
            if (producerPlaylist.AudioVolume != null)
            {
                if (producerPlaylist.AudioVolume.In >= endTime)
                {
                    _audio.Tractor.RemoveChild(producerPlaylist.AudioVolume.Filter);
                }
                else if (producerPlaylist.AudioVolume.Out > endTime)
                {
                    producerPlaylist.AudioVolume.Filter.Attributes["out"].Value = endTime.ToString();
                }
            }
        }
    }
}
