namespace MovieMaker.LogFactory
{
    /// <summary>
    /// 日志级别
    /// </summary>
    public enum LogType
    {
        /// <summary>
        /// INFO marks a finished conversion; ERROR accompanies a caught exception.
        /// </summary>
        INFO,
        ERROR
    }
}
