using System;
using System.IO;
using UnityEngine;

/// <summary>
/// Logging through Unity's console; with writeFile the line is also appended to a dated file in
/// ConstantUtils.LogErrorPath.
/// </summary>
public static class LogUtils
{
    public static void Log(string msg, bool writeFile = false)
    {
        Debug.Log(msg);
        if (writeFile)
        {
            WriteFile("Log", msg);
        }
    }

    public static void LogError(string msg, bool writeFile = false)
    {
        Debug.LogError(msg);
        if (writeFile)
        {
            WriteFile("Error", msg);
        }
    }

    private static void WriteFile(string level, string msg)
    {
        try
        {
            Directory.CreateDirectory(ConstantUtils.LogErrorPath);
            string file = Path.Combine(ConstantUtils.LogErrorPath, DateTime.Now.ToString("yyyyMMdd") + ".log");
            File.AppendAllText(file, StringUtils.Format("{0:HH:mm:ss} [{1}] {2}\n", DateTime.Now, level, msg));
        }
        catch (Exception e)
        {
            // Logging must never break the caller.
            Debug.LogError(e.Message);
        }
    }
}
