/*
 * Rewrites the frame size and display aspect of an MLT project file in place. ConvertAspect loads
 * the document and takes width and height from the aspect model, unless the video content supplies
 * its own. It then overwrites four attributes on the first child of the root mlt element and saves
 * back to the same path. Any exception, including an unparsable size string or a missing
 * attribute, is logged and returns false before the save is reached.
 */
using System;
using System.Xml;
using MovieMaker.LogFactory;
using MovieMaker.LogFactory.ITF;
using MovieMaker.Models.JsonModels;
using MovieMaker.Models.Model.RatioModel;

namespace MovieMaker.ProjectXmlService
{
    internal class DisplayAspectConvert
    {
        private ILog _Logger;
        public DisplayAspectConvert(ILog logger)
        {
            _Logger = logger;
        }
        public bool ConvertAspect(string xmlFile,
            VideoContent videoContent,
            AspectRatioModel aspectRatioModel)
        {
            try
            {
                XmlDocument document = new XmlDocument();
                document.Load(xmlFile);
                // Example: a model of 1920x1080 with video content Width "1280" and an empty
                // Height gives width 1280 and height 1080. A non-numeric string makes int.Parse
                // throw, and the method returns false.
                int width = aspectRatioModel.ResolutionWidth;
                int height = aspectRatioModel.ResolutionHeight;
                if (videoContent != null)
                {
                    if (!string.IsNullOrEmpty(videoContent.Width))
                    {
                        width = int.Parse(videoContent.Width);
                    }
                    if (!string.IsNullOrEmpty(videoContent.Height))
                    {
                        height = int.Parse(videoContent.Height);
                    }
                }
                int displayAspectNum = aspectRatioModel.RatioX;
                int displayAspectDen = aspectRatioModel.RatioY;

                // The first child of mlt is taken as the target node. A missing width, height or
                // display_aspect attribute on it throws and ends in false.
                XmlNode node = document.SelectSingleNode("mlt").ChildNodes[0];

                // The description attribute is dropped rather than rewritten.
                XmlAttribute attributeDes = node.Attributes["description"];
                if (attributeDes != null)
                {
                    node.Attributes.Remove(attributeDes);
                }
                node.Attributes["width"].Value = width.ToString();
                node.Attributes["height"].Value = height.ToString();
                node.Attributes["display_aspect_num"].Value = displayAspectNum.ToString();
                node.Attributes["display_aspect_den"].Value = displayAspectDen.ToString();
                document.Save(xmlFile);
            }
            catch (Exception ex)
            {
                // The failure is logged at INFO level, so the caller learns of it only from the
                // false result.
                _Logger?.Log(LogType.INFO,"Convert mlt xml Display Aspect Fail.", ex);
                return false;
            }
            return true;
        }
    }
}
