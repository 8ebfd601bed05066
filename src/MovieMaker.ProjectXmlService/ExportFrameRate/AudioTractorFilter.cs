/*
 * Reads a tractor-level audio filter node into its in/out frame range and a name-to-text map of
 * its property children. AudioTractorXml uses these to recognise fade-in, fade-out and volume
 * filters.
 */
using System;
using System.Collections.Generic;
using System.Xml;

namespace MovieMaker.ProjectXmlService.ExportFrameRate
{
    internal class AudioTractorFilter
    {
        public XmlNode Filter { get; private set; }
        public int? In { get; private set; }

        public int? Out { get; private set; }

        private int? _duration = null;
        public int? Duration
        {
            get { return _duration; }
        }

        private Dictionary<string, string> _dicProperty = new Dictionary<string, string>();

        public Dictionary<string, string> Property
        {
            get { return _dicProperty; }
        }
        public AudioTractorFilter(XmlNode filter)
        {
            Filter = filter;
            if (filter.Attributes["in"] != null)
            {
                In = Int32.Parse(filter.Attributes["in"].Value);
            }
            else
            {
                // A missing in attribute counts as frame 0, while a missing out stays null, so
                // Duration is null exactly when out is absent. Example: in 10 and out 39 give a
                // duration of 30.
                In = 0;
            }
            if (filter.Attributes["out"] != null)
            {
                Out = Int32.Parse(filter.Attributes["out"].Value);
            }

            if (In != null && Out != null)
            {
                _duration = Out - In + 1;
            }

            foreach (XmlNode child in filter.ChildNodes)
            {
                if (child.Name == "property")
                {
                    XmlAttribute nameAttribute = child.Attributes["name"];
                    if (nameAttribute != null)
                    {
                        // If a property name repeats, the last value wins.
                        _dicProperty[nameAttribute.Value] = child.InnerText;
                    }
                }
            }
        }
    }
}
