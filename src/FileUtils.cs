/*
 * Holds two independent helpers: a lowercase hex MD5 of a string's UTF-8 bytes, and decoding of an
 * image file into a new texture.
 */
using System.IO;
using System.Security.Cryptography;
using System.Text;
using UnityEngine;

namespace Utils
{
    public static class FileUtils
    {
        /// <summary>
        /// 字符串的 MD5（32 位小写），用作缓存文件名
        /// </summary>
        public static string GetMd5Hash(string input)
        {
            using (MD5 md5 = MD5.Create())
            {
                byte[] hash = md5.ComputeHash(Encoding.UTF8.GetBytes(input));
                StringBuilder sb = new StringBuilder(hash.Length * 2);
                foreach (byte b in hash)
                {
                    // "x2" writes each of the 16 hash bytes as two lowercase hex digits, giving 32
                    // characters.
                    sb.Append(b.ToString("x2"));
                }
                return sb.ToString();
            }
        }

        /// <summary>
        /// 读取本地图片（调用方已确认文件存在），解码失败返回 null
        /// </summary>
        public static Texture2D ReadLocalImage(string path)
        {
            // The 2×2 size is a placeholder; LoadImage resizes the texture to match the image.
            Texture2D texture = new Texture2D(2, 2);
            if (!texture.LoadImage(File.ReadAllBytes(path)))
            {
                LogUtils.LogError("image unreadable: " + path);
                return null;
            }
            return texture;
        }
    }
}
