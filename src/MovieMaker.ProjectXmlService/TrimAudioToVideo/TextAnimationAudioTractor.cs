/*
 * Groups one tractor node with the producer/playlist pairs found before it in the document, kept
 * in document order; the list starts empty.
 */
using System.Collections.Generic;
using System.Xml;

namespace MovieMaker.ProjectXmlService.TrimAudioToVideo
{
    internal class TextAnimationAudioTractor
    {
        public XmlNode Tractor;
        public List<TextAnimationAudioXml> ProducerPlaylist;
        public TextAnimationAudioTractor()
        {
            ProducerPlaylist = new List<TextAnimationAudioXml>();
        }
    }
}
