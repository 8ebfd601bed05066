/*
 * Converts a saved project XML to a target frame rate, in place. Converter takes the rate from
 * VideoContent and falls back to 25 when it is missing or not an integer. For 0 or 25 it returns
 * true without touching the file. Otherwise it loads the document, wraps each top-level profile,
 * producer, playlist and tractor child of the mlt root, has TransformFrame rewrite them, and saves
 * to the same path. Exceptions are logged and reported as false; a missing file returns false
 * without logging.
 */
using MovieMaker.LogFactory.ITF;
using MovieMaker.Models.JsonModels;
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;

namespace MovieMaker.ProjectXmlService.ExportFrameRate.ProfessionalTrack
{
    internal class FrameRateTransform : IDisposable
    {
        private ILog _logger;
        internal FrameRateTransform(ILog logger)
        {
            _logger = logger;
        }

        #region 基础
        /// <summary>
        /// Only 0 and 25 mean no conversion is needed; 25 is also the value used when no rate can
        /// be parsed.
        /// </summary>
        private bool Check(int frameRate)
            => frameRate != 0 && frameRate != 25;
        #endregion

        #region 基础实现
        /// <summary>
        /// 转帧率
        /// </summary>
        /// <param name="xmlFile">源文件路径信息</param>
        /// <param name="videoContent">视频帧率</param>
        /// <returns>转帧率是否成功</returns>
        public bool Converter(string xmlFile, VideoContent videoContent)
        {
            if (!File.Exists(xmlFile))
                return false;
            try
            {
                int frameRate = 25;
                if (videoContent != null && int.TryParse(videoContent.FrameRate, out int frameRateVal))
                {
                    frameRate = frameRateVal;
                }
                if (!Check(frameRate))
                    return true;
                XmlDocument xmlDoc = new XmlDocument();
                xmlDoc.Load(xmlFile);
                // profileEntity stays null when the document has no profile element and is passed
                // on that way; with several, the last one is used.
                ProfileXml profileEntity = null;
                List<Producer> lstProducers = new List<Producer>();
                List<Playlist> lstPlaylists = new List<Playlist>();
                List<Tractor> lstTractors = new List<Tractor>();
                XmlNode mltNode = xmlDoc.SelectSingleNode("mlt");
                #region 初始化实体
                for (int i = 0; i < mltNode.ChildNodes.Count; i++)
                {
                    XmlNode entryNode = mltNode.ChildNodes[i];
                    if (entryNode.Name == "profile")
                    {
                        profileEntity = new ProfileXml(entryNode, frameRate);
                    }
                    else if (entryNode.Name == "producer")
                    {
                        lstProducers.Add(new Producer(entryNode));
                    }
                    else if (entryNode.Name == "playlist")
                    {
                        lstPlaylists.Add(new Playlist(entryNode));
                    }
                    else if (entryNode.Name == "tractor")
                    {
                        lstTractors.Add(new Tractor(entryNode, _logger));
                    }
                }
                #endregion

                TransformFrame transformFrame = new TransformFrame(profileEntity, lstTractors, lstPlaylists, lstProducers, frameRate, xmlDoc);
                transformFrame.Convert();

                // The file is overwritten only after Convert has finished, so an exception during
                // conversion leaves the file on disk unchanged.
                xmlDoc.Save(xmlFile);
                _logger?.Log(LogFactory.LogType.INFO, string.Format("Converter Xml Rate to {0} success.", frameRate), null);
            }
            catch (Exception ex)
            {
                _logger?.Log(LogFactory.LogType.ERROR, "Converter Xml Rate Fali.", ex);
                return false;
            }
            return true;
        }
        #endregion

        #region IDispose
        public void Dispose()
        {
         
        }
        #endregion
    }
}
