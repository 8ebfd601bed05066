/*
 * Holds video width, height and frame rate as strings rather than numbers.
 */
namespace MovieMaker.Models.JsonModels
{
    /// <summary>
    /// 视频参数（JSON 模型，数值以文本传入）
    /// </summary>
    public class VideoContent
    {
        public string Width { get; set; }
        public string Height { get; set; }
        public string FrameRate { get; set; }
    }
}
