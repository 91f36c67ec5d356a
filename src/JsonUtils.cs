/*
 * Both lookups scan a JSON array in order and collect matching rows into a fresh array. They
 * compare by the field's ToString, so a number 3 matches the string "3".
 */
using LitJson;

namespace Utils
{
    /// <summary>
    /// 在 Json 数组（配置表或服务器返回的列表）中按值查找行
    /// </summary>
    public static class JsonUtils
    {
        /// <summary>
        /// 返回 key 字段等于 value 的行组成的数组；onlyFirst 时找到第一行即停止
        /// </summary>
        public static JsonData MatchJsonDataByKey(JsonData array, string value, string key, bool onlyFirst = false)
        {
            JsonData result = NewArray();
            for (int i = 0; i < array.Count; i++)
            {
                JsonData row = array[i];
                // Rows that are not objects, lack the key or hold null are skipped rather than
                // throwing.
                if (row.IsObject && row.ContainsKey(key) && row[key] != null && row[key].ToString() == value)
                {
                    result.Add(row);
                    if (onlyFirst)
                    {
                        break;
                    }
                }
            }
            // Never null: no match gives an empty array.
            return result;
        }

        /// <summary>
        /// 返回第 col 列的值等于 value 的行组成的数组；onlyFirst 时找到第一行即停止
        /// </summary>
        public static JsonData MatchJsonDataByCol(JsonData array, string value, int col, bool onlyFirst = false)
        {
            JsonData result = NewArray();
            for (int i = 0; i < array.Count; i++)
            {
                JsonData row = array[i];
                // col picks a field by its position in the row's field order, and the col <
                // row.Count check skips rows with fewer fields.
                if (row.IsObject && col < row.Count && row[col] != null && row[col].ToString() == value)
                {
                    result.Add(row);
                    if (onlyFirst)
                    {
                        break;
                    }
                }
            }
            return result;
        }

        private static JsonData NewArray()
        {
            JsonData array = new JsonData();
            // Setting the type makes an empty result a real array with Count 0.
            array.SetJsonType(JsonType.Array);
            return array;
        }
    }
}
