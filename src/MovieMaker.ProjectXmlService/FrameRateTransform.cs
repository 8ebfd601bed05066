/*
 * Rescales an MLT project file for a target frame rate. Converter reads the rate from the video
 * content, loads the document and wraps every child of the root mlt element. It sorts them into a
 * profile, one main track, text animation tracks and audio tracks, all held in fields. Replace
 * then rewrites the profile and, unless the rate is 25 or 0, scales the tracks by the rate divided
 * by 25; the document is then saved to the same path. Clear rebuilds the track fields on each
 * call, so one instance handles one file at a time.
 */
using MovieMaker.LogFactory;
using MovieMaker.LogFactory.ITF;
using MovieMaker.Models.JsonModels;
using MovieMaker.ProjectXmlService.ExportFrameRate;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;

namespace MovieMaker.ProjectXmlService
{
    internal class FrameRateTransform
    {
        /// <summary>
        /// Set by FindProfileXml; unlike the track fields, Clear does not reset it.
        /// </summary>
        ProfileXml _profileXml;
        MainTrack _mainTrack;
        List<TextAnimationTrack> _lstTextAnimation;
        List<AudioTrack> _lstAudioTrack;
        private ILog _Logger;
        internal FrameRateTransform(ILog logger)
        {
            _Logger = logger;
            Clear();
        }

        /// <summary>
        /// Resets the track collections before each conversion so tracks from a previous file don't
        /// carry over.
        /// </summary>
        private void Clear()
        {

            _mainTrack = new MainTrack();
            _lstTextAnimation = new List<TextAnimationTrack>();
            _lstAudioTrack = new List<AudioTrack>();
        }

        /// <summary>
        /// Returns true only when scaling is needed: Replace divides by 25, so 25 gives a factor of
        /// 1 and 0 would give a factor of 0.
        /// </summary>
        bool Check(int frameRate)
        {
            return frameRate != 0 && frameRate != 25;
        }

        /// <summary>
        /// Wraps each direct child of mlt in document order. The order matters because
        /// FindProducerPlaylist pairs a producer with the node right after it.
        /// </summary>
        private List<MLTXmlNode> ForEachXmlNode(XmlDocument document)
        {
            List<MLTXmlNode> lstMltNodes = new List<MLTXmlNode>();

            XmlNode mltNode = document.SelectSingleNode("mlt");

            for (int i = 0; i < mltNode.ChildNodes.Count; i++)
            {
                XmlNode node = mltNode.ChildNodes[i];
                lstMltNodes.Add(new MLTXmlNode(node));
            }
            return lstMltNodes;
        }

        /// <summary>
        /// Tractors are sorted before producer/playlist pairs are matched, since
        /// FindProducerPlaylist looks up text and audio tracks by the ids FindTractor registered.
        /// </summary>
        private void FindXmlNode(XmlDocument document, int frameRate)
        {
            List<MLTXmlNode> lstMltNodes = ForEachXmlNode(document);

            FindProfileXml(lstMltNodes, frameRate);

            FindTractor(lstMltNodes);

            FindProducerPlaylist(lstMltNodes);

        }

        /// <summary>
        /// The profile is replaced for every rate, including 25; only the track scaling depends on
        /// needCalculateRate.
        /// </summary>
        private void Replace(int frameRate,bool needCalculateRate)
        {
            _profileXml.Replace();

            if (needCalculateRate)
            {
                // Example: 30 fps gives 30 / 25.0 = 1.2, and 24 fps gives 0.96. The floating-point
                // divisor keeps integer division from truncating these to 1 and 0.
                double rate = frameRate / 25.0D;
                _mainTrack.Replace(rate);

                foreach (TextAnimationTrack textAnimationTrack in _lstTextAnimation)
                {
                    // Text and audio tracks receive the main track's producer playlist together
                    // with the factor.
                    textAnimationTrack.Replace(_mainTrack.ProducerPlaylist, rate);
                }

                foreach (AudioTrack audioTrack in _lstAudioTrack)
                {
                    audioTrack.Replace(_mainTrack.ProducerPlaylist, rate);
                }
            }
        }
        public bool Converter(string xmlFile, VideoContent videoContent)
        {
            // A missing file returns false without logging and without touching the fields.
            if (!File.Exists(xmlFile))
            {
                return false;
            }
            Clear();
            try
            {
                // Falls back to 25 when the content is null or its FrameRate doesn't parse, which
                // makes Check return false and skips scaling.
                int frameRate = 25;
                if (videoContent != null && 
                    int.TryParse(videoContent.FrameRate, out int result))
                {
                    frameRate = result;
                }
                var needCalculateRate= Check(frameRate);
                
                // Load errors are logged inside OpenDocument, which then returns an empty
                // document. The mlt lookup on that empty document throws, so the catch below still
                // returns false.
                var document = OpenDocument(xmlFile);

                FindXmlNode(document,frameRate);

                Replace(frameRate, needCalculateRate);

                SaveDocument(document, xmlFile);
            }
            catch (Exception ex)
            {
                _Logger.Log(LogType.ERROR, "Converter Xml Rate Fali.", ex);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Only the first profile node is used; later ones are ignored.
        /// </summary>
        private void FindProfileXml(List<MLTXmlNode> mltNodes,int frameRate)
        {
            for (int i = 0; i < mltNodes.Count; i++)
            {
                MLTXmlNode xmlNode = mltNodes[i];
                if (xmlNode.Name == "profile")
                {
                    _profileXml = new ProfileXml(xmlNode.Node,frameRate);
                    break;
                }
            }
        }


        /// <summary>
        /// Dispatches each tractor on its id. Track0 goes to the main track, and it is tested first
        /// so it never becomes a text animation track. Other ids starting with Track each create a
        /// text animation track, and AudioTrack ids each create an audio track. maintractor and
        /// interface_tractor are handed to the main track, and any other id is ignored.
        /// </summary>
        private void FindTractor(List<MLTXmlNode> mltNodes)
        {
            for (int i = 0; i < mltNodes.Count; i++)
            {
                MLTXmlNode xmlNode = mltNodes[i];
                if (xmlNode.Name == "tractor")
                {
                    string id = xmlNode.ID;
                    if (id == "Track0")
                    {
                        MainTractorXml mainTractorXml = new MainTractorXml(xmlNode.Node);
                        _mainTrack.AddTractor(mainTractorXml);
                    }
                    else if (id.StartsWith("Track"))
                    {
                        TextAnimationTrack textAnimationTrack = new TextAnimationTrack(id);
                        _lstTextAnimation.Add(textAnimationTrack);

                        TextAnimationTractorXml textAnimationTractorXml = new TextAnimationTractorXml(xmlNode.Node);
                        textAnimationTrack.AddTractor(textAnimationTractorXml);
                    }
                    else if (id.StartsWith("AudioTrack"))
                    {
                        AudioTrack audioTrack = new AudioTrack(id);
                        AudioTractorXml audioTractorXml = new AudioTractorXml(xmlNode.Node);
                        audioTrack.AddTractor(audioTractorXml);
                        _lstAudioTrack.Add(audioTrack);
                    }
                    else if (id == "maintractor")
                    {
                        _mainTrack.SetMaintractor(xmlNode.Node);
                    }
                    else if (id == "interface_tractor")
                    {
                        _mainTrack.SetInterfaceTractor(xmlNode.Node);
                    }
                }
            }
        }

        /// <summary>
        /// Pairs each producer that has a TrackID property with the playlist directly after it, and
        /// routes the pair by that id. Track0 goes to the main track; other ids go to the text
        /// animation or audio track registered under that id, and unknown ids are dropped. A
        /// producer not followed by a playlist is skipped. After a match the counter advances an
        /// extra step, so the playlist is not examined again. Example: producer(Track2), playlist,
        /// producer(Track0), playlist visits only i = 0 and 2.
        /// </summary>
        private void FindProducerPlaylist(List<MLTXmlNode> mltNodes)
        {

            for (int i = 0; i < mltNodes.Count; i++)
            {
                MLTXmlNode currentXmlNode = mltNodes[i];
                string trackId = FindProducerTrackId(currentXmlNode.Node);
                if (currentXmlNode.Name == "producer" && !string.IsNullOrEmpty(trackId))
                {
                    if (i + 1 < mltNodes.Count)
                    {
                        MLTXmlNode currentPlaylist = mltNodes[i + 1];
                        if (currentPlaylist.Name == "playlist")
                        {
                            if (trackId == "Track0")
                            {
                                MainTrackProducerPlaylist producerPlaylist =
                                    new MainTrackProducerPlaylist(currentXmlNode.Node, currentPlaylist.Node);
                                _mainTrack.Add(producerPlaylist);
                            }
                            else
                            {
                                TextAnimationTrack textAnimationTrack = _lstTextAnimation.FirstOrDefault(t => t.TrackId == trackId);
                                if (textAnimationTrack != null)
                                {
                                    TextAnimationProducerPlaylist producerPlaylist =
                                        new TextAnimationProducerPlaylist(currentXmlNode.Node, currentPlaylist.Node);
                                    textAnimationTrack.Add(producerPlaylist);
                                }

                                AudioTrack audioTrack = _lstAudioTrack.FirstOrDefault(t => t.TrackId == trackId);
                                if (audioTrack != null)
                                {
                                    AudioProducerPlaylist audioProducerPlaylist =
                                        new AudioProducerPlaylist(currentXmlNode.Node, currentPlaylist.Node);
                                    audioTrack.Add(audioProducerPlaylist);
                                }
                            }
                            i++;
                        }

                    }

                }
            }




        }

        /// <summary>
        /// Returns an empty document instead of throwing when loading fails.
        /// </summary>
        private XmlDocument OpenDocument(string xmlFile)
        {
            XmlDocument document = new XmlDocument();
            try
            {
                document.Load(xmlFile);
            }
            catch (Exception ex)
            {
                _Logger?.Log(LogType.ERROR, "open mlt xml file fail.", ex);
            }
            return document;
        }

        /// <summary>
        /// Overwrites the file the document was read from.
        /// </summary>
        private void SaveDocument(XmlDocument document, string xmlFile)
        {
            if (document != null)
            {
                document.Save(xmlFile);
            }
        }

        /// <summary>
        /// Only the text animation list is cleared; the other fields are left as they are.
        /// </summary>
        public void Dispose()
        {
            _lstTextAnimation?.Clear();

        }

        /// <summary>
        /// Returns the inner text of the first child whose name attribute is TrackID, or an empty
        /// string when there is none. FindProducerPlaylist treats the empty string as "not a track
        /// producer".
        /// </summary>
        string FindProducerTrackId(XmlNode xmlNode)
        {
            foreach (XmlNode node in xmlNode.ChildNodes)
            {
                if (node.Attributes["name"] != null
                    && node.Attributes["name"].Value == "TrackID")
                {
                    return node.InnerText;
                }
            }
            return string.Empty;

        }
    }
}
