/*
 * Converts between Unix timestamps in seconds and DateTime through DateTimeOffset. GetCurTimeStamp
 * reads UTC, while the other two methods go through local time.
 */
using System;

namespace Utils
{
    /// <summary>
    /// 时间戳工具，时间戳单位均为秒
    /// </summary>
    public static class DateUtils
    {
        /// <summary>
        /// 当前时间戳
        /// </summary>
        public static long GetCurTimeStamp()
        {
            return DateTimeOffset.UtcNow.ToUnixTimeSeconds();
        }

        /// <summary>
        /// 本地时间转时间戳
        /// </summary>
        public static long GetTimeStampByDateTime(DateTime dateTime)
        {
            // A DateTime whose Kind is Unspecified counts as local time.
            return new DateTimeOffset(dateTime).ToUnixTimeSeconds();
        }

        /// <summary>
        /// 时间戳转本地时间
        /// </summary>
        public static DateTime GetDateTimeByTimeStamp(double timeStamp)
        {
            // Multiplying by 1000 keeps the fraction to the millisecond, so 1.5 becomes 1500 ms.
            return DateTimeOffset.FromUnixTimeMilliseconds((long)(timeStamp * 1000)).LocalDateTime;
        }
    }
}
