using MovieMaker.Models.JsonModels;
using MovieMaker.Models.Model.RatioModel;
namespace MovieMaker.ProjectXmlService
{
    /// <summary>
    /// Each member takes an MLT XML file path first. CanTrimAudioToVideo also returns maxTime as an
    /// out value, which implementations must assign on every return path.
    /// </summary>
    public interface IMltXmlConverter
    {
        /// <summary>
        /// 转换视频为预设比例
        /// </summary>
        /// <param name="xmlFile">视频的xml文件</param>
        /// <param name="videoContent">所选视频比例</param>
        bool ConvertAspect(string xmlFile, VideoContent videoContent, AspectRatioModel aspectRatioModel);

        /// <summary>
        /// 转换视频为预设帧
        /// </summary>
        /// <param name="videoContent">所选视频比例</param>
        bool ConverterFrameRate(string xmlFile, VideoContent videoContent);

        /// <summary>
        /// 裁剪音频的时长到视频时间
        /// </summary>
        void TrimAudioToVideoLength(string xmlFile);

        /// <summary>
        /// 检查是否音频被裁剪过
        /// </summary>
        bool CanTrimAudioToVideo(string xmlFile, out int maxTime);


    }

}
