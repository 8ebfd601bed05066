/*
 * Resolves the Images folder under the current application domain's base directory, recomputed on
 * each access.
 */
using System;
using System.IO;

namespace MovieMaker.Common.Utls
{
    public static class PathUtils
    {
        /// <summary>
        /// 程序目录下的 Images 文件夹
        /// </summary>
        public static string ImagesAppPath
        {
            get { return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Images"); }
        }
    }
}
