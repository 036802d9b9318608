using System;

namespace iSMongoDB
{
    public static class ExtentionClass
    {
        /// <summary>
        /// File size as text, e.g. "1.5 MB".
        /// </summary>
        public static string ToFileSize(this long size)
        {
            string[] units = { "B", "KB", "MB", "GB", "TB", "PB", "EB" };
            double value = size;
            int unit = 0;
            while (value >= 1024 && unit < units.Length - 1)
            {
                value /= 1024;
                unit++;
            }
            return String.Format("{0:0.##} {1}", value, units[unit]);
        }
    }
}
