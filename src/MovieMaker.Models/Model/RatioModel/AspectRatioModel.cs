/*
 * Pairs the ratio RatioX:RatioY with a resolution; the example fills all four from parsed
 * integers.
 */
namespace MovieMaker.Models.Model.RatioModel
{
    /// <summary>
    /// 预设视频比例
    /// </summary>
    public class AspectRatioModel
    {
        public int ResolutionWidth { get; set; }
        public int ResolutionHeight { get; set; }
        public int RatioX { get; set; }
        public int RatioY { get; set; }
    }
}
