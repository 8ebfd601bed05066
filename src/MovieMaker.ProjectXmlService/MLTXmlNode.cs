/*
 * Wraps one child of an MLT document with its element name and its id attribute, which is empty
 * when absent. For playlist elements it also records the producer named by the first child that
 * has a producer attribute. These values are read once in the constructor, so later edits to the
 * node don't show in ID, Name or Producer.
 */
using System.Xml;

namespace MovieMaker.ProjectXmlService
{
    internal class MLTXmlNode
    {
        public string ID { get; private set; }
        public string Name { get; private set; }
        private string _producer;
        public string Producer { get { return _producer; } }
        public XmlNode Node { get; set; }
        public MLTXmlNode(XmlNode node)
        {
            XmlAttribute attributeID = node.Attributes["id"];
            ID = attributeID == null ? "" : attributeID.Value;
            Name =node.Name;
            Node = node;
            FindProducer();
        }

        private void FindProducer()
        {
            if (Name == "playlist")
            {
                foreach (XmlNode item in Node.ChildNodes)
                {
                    XmlAttribute attribute= item.Attributes["producer"];
                    if (attribute != null)
                    {
                        _producer = attribute.Value;
                        return;
                    }
                }
            }
        }

    }
}
