/*
 * Hands out the MLT project converter as its interface, built with the given logger.
 */
using MovieMaker.LogFactory.ITF;

namespace MovieMaker.ProjectXmlService
{
    public class FrameRateConverterFactory
    {
        public static IMltXmlConverter CreateConverter(ILog logger)
        {
            return new MltXmlConverter(logger);
        }
    }
}
