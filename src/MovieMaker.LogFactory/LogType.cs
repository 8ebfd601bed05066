namespace MovieMaker.LogFactory
{
    /// <summary>
    /// 日志级别（INF、ERR、Error 为同一级别的别名）
    /// </summary>
    public enum LogType
    {
        INFO,
        ERROR,
        INF = INFO,
        ERR = ERROR,
        Error = ERROR
    }
}
