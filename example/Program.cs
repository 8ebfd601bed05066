/*
 * Command-line driver that takes a job name and an XML file path, creates a converter through
 * FrameRateConverterFactory with a log that writes to standard error, runs one converter call for
 * that job and prints its result to standard output. Usage errors and unknown jobs return exit
 * code 2, and a completed job returns 0.
 */
using System;
using System.IO;
using MovieMaker.LogFactory;
using MovieMaker.LogFactory.ITF;
using MovieMaker.Models.JsonModels;
using MovieMaker.Models.Model.RatioModel;

namespace MovieMaker.ProjectXmlService.Example
{
    /// <summary>
    /// 调用方的日志：写到控制台
    /// </summary>
    internal class ConsoleLog : ILog
    {
        public void Log(LogType logType, string message, Exception ex)
        {
            // ex?.Message leaves the third field empty when no exception is passed, instead of
            // throwing.
            Console.Error.WriteLine("{0}: {1} {2}", logType, message, ex?.Message);
        }
    }

    internal static class Program
    {
        private static int Main(string[] args)
        {
            // Every job needs at least the job name and the file path, because args[1] is read
            // unconditionally below.
            if (args.Length < 2)
            {
                Console.Error.WriteLine("usage: aspect FILE RATIO_X RATIO_Y RES_WIDTH RES_HEIGHT [WIDTH HEIGHT] | framerate FILE FPS | cantrim FILE | trim FILE");
                return 2;
            }
            IMltXmlConverter converter = FrameRateConverterFactory.CreateConverter(new ConsoleLog());
            string xmlFile = args[1];
            switch (args[0])
            {
                case "aspect":
                    AspectRatioModel aspectRatioModel = new AspectRatioModel
                    {
                        RatioX = int.Parse(args[2]),
                        RatioY = int.Parse(args[3]),
                        ResolutionWidth = int.Parse(args[4]),
                        ResolutionHeight = int.Parse(args[5])
                    };
                    // The optional size is used only when both WIDTH and HEIGHT are given (eight
                    // arguments); otherwise null is passed.
                    VideoContent videoContent = args.Length > 7 ? new VideoContent { Width = args[6], Height = args[7] } : null;
                    Console.WriteLine(converter.ConvertAspect(xmlFile, videoContent, aspectRatioModel));
                    return 0;
                case "framerate":
                    Console.WriteLine(converter.ConverterFrameRate(xmlFile, new VideoContent { FrameRate = args[2] }));
                    return 0;
                case "cantrim":
                    //CanTrimAudioToVideo 会删除所检查的文件，因此交给它一个临时副本
                    string copy = Path.GetTempFileName();
                    File.Copy(xmlFile, copy, true);
                    bool canTrim = converter.CanTrimAudioToVideo(copy, out int maxTime);
                    Console.WriteLine("{0} {1}", canTrim, maxTime);
                    return 0;
                case "trim":
                    converter.TrimAudioToVideoLength(xmlFile);
                    return 0;
            }
            // Reached only for unmatched job names, since every case returns.
            Console.Error.WriteLine("unknown job: " + args[0]);
            return 2;
        }
    }
}
