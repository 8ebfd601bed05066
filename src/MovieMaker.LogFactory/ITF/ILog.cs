/*
 * Caller-implemented logging contract taking a log type, message and exception per entry.
 */
using System;

namespace MovieMaker.LogFactory.ITF
{
    /// <summary>
    /// 日志接口，由调用方传入实现
    /// </summary>
    public interface ILog
    {
        void Log(LogType logType, string message, Exception ex);
    }
}
