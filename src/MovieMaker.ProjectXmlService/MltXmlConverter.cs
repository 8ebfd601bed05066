/*
 * Puts trimming, aspect conversion and frame-rate conversion of MLT project files behind one
 * interface. Each call is forwarded to a helper built in the constructor with the shared logger.
 * Error handling differs per call: TrimAudioToVideoLength logs and swallows exceptions,
 * CanTrimAudioToVideo lets them propagate, and the other two return the helper's bool.
 */
using MovieMaker.LogFactory;
using MovieMaker.LogFactory.ITF;
using MovieMaker.Models.JsonModels;
using MovieMaker.Models.Model.RatioModel;
using System;
namespace MovieMaker.ProjectXmlService
{
    internal class MltXmlConverter : IMltXmlConverter, IDisposable
    {
        TrimAudioToVideo.TrimPlaceholderAudioVideo _trimPlaceholderAudio;
        ExportFrameRate.ProfessionalTrack.FrameRateTransform _frameRateTransform;
        DisplayAspectConvert _displayAspectConvert;
        ILog _Logger;
        public MltXmlConverter(ILog logger)
        {
            _Logger = logger;
            _trimPlaceholderAudio = new TrimAudioToVideo.TrimPlaceholderAudioVideo();
            _frameRateTransform = new ExportFrameRate.ProfessionalTrack.FrameRateTransform(logger);
            _displayAspectConvert = new DisplayAspectConvert(logger);
        }

        /// <summary>
        /// The helper loads and then deletes xmlFile, so the path passed here no longer exists once
        /// the call returns.
        /// </summary>
        public bool CanTrimAudioToVideo(string xmlFile,out int maxTime)
        {
            return _trimPlaceholderAudio.CanTrimAudioToVideo(xmlFile,out maxTime);
        }

        public void TrimAudioToVideoLength(string xmlFile)
        {
            try
            {
                _trimPlaceholderAudio.TrimAudioToVideo(xmlFile);
            }
            catch (Exception ex)
            {
                _Logger.Log(LogType.ERROR, "TrimAudioToVideoLength Fail.", ex);
            }
        }

        public bool ConvertAspect(string xmlFile, VideoContent videoContent, AspectRatioModel aspectRatioModel)
        {
            return _displayAspectConvert.ConvertAspect(xmlFile, videoContent, aspectRatioModel);
        }

        public bool ConverterFrameRate(string xmlFile, VideoContent videoContent)
        {
            return _frameRateTransform.Converter(xmlFile, videoContent);
        }

        /// <summary>
        /// Only the frame-rate helper is disposed; the other two helpers define no Dispose.
        /// </summary>
        public void Dispose()
        {
            _frameRateTransform?.Dispose();
        }
    }
}
