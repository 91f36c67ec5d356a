/*
 * Truncates toward zero through decimal: 1.239 with 2 digits gives 1.23, and -1.239 gives -1.23.
 */
using System;

namespace Utils
{
    public static class MathUtils
    {
        /// <summary>
        /// 保留 digits 位小数，多余的舍去（金额不多算）
        /// </summary>
        public static float ConvertPointNum(float value, int digits)
        {
            decimal scale = (decimal)Math.Pow(10, digits);
            return (float)(Math.Truncate((decimal)value * scale) / scale);
        }
    }
}
