/*
 * RecordingLog captures what the converter logs so that tests can assert on it. TestFiles makes a
 * private temporary copy of a fixture project, reloads it as XML and compares values selected by
 * XPath.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using MovieMaker.Common.Utls;
using MovieMaker.LogFactory;
using MovieMaker.LogFactory.ITF;
using Xunit;

namespace MovieMaker.ProjectXmlService.Tests
{
    /// <summary>
    /// 记录收到的日志
    /// </summary>
    internal class RecordingLog : ILog
    {
        /// <summary>
        /// Level and message pairs in call order; the exception passed to Log is not kept.
        /// </summary>
        public List<(LogType LogType, string Message)> Entries { get; } = new List<(LogType, string)>();

        public void Log(LogType logType, string message, Exception ex)
        {
            Entries.Add((logType, message));
        }
    }

    internal static class TestFiles
    {
        /// <summary>
        /// 把 Data 下的工程复制到临时文件，填入占位图路径，可再替换一段文本
        /// </summary>
        public static string Copy(string name, string oldValue = null, string newValue = null)
        {
            string text = File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "Data", name))
                .Replace("{ImagesAppPath}", PathUtils.ImagesAppPath);
            if (oldValue != null)
            {
                // Asserting that the text is present makes a stale fixture edit fail loudly
                // instead of silently testing the unedited project.
                Assert.Contains(oldValue, text);
                text = text.Replace(oldValue, newValue);
            }
            // A fresh GUID name keeps each test's copy separate, so converters that rewrite or
            // delete it can't affect other tests.
            string file = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".mlt");
            File.WriteAllText(file, text);
            return file;
        }

        public static XmlDocument Load(string file)
        {
            XmlDocument document = new XmlDocument();
            document.Load(file);
            return document;
        }

        /// <summary>
        /// 逐个比较 xpath 所指的值
        /// </summary>
        public static void AssertValues(string file, params (string XPath, string Expected)[] checks)
        {
            XmlDocument document = Load(file);
            foreach (var check in checks)
            {
                // Prefixing both sides with the XPath puts the path in the failure message. A
                // missing node gives null text, so a null expected value passes for both an absent
                // node and an empty one.
                Assert.Equal(check.XPath + " = " + check.Expected, check.XPath + " = " + document.SelectSingleNode(check.XPath)?.InnerText);
            }
        }
    }
}
