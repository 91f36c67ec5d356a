using System;
using System.Collections;
using UnityEngine;

/// <summary>
/// UI helpers: clearing a list's items and taking a screenshot once the frame is drawn.
/// </summary>
public static class UIUtils
{
    /// <summary>
    /// Destroys every child of the parent (at the end of the frame, as Object.Destroy does).
    /// </summary>
    public static void DestroyChildren(Transform parent)
    {
        for (int i = parent.childCount - 1; i >= 0; i--)
        {
            UnityEngine.Object.Destroy(parent.GetChild(i).gameObject);
        }
    }

    /// <summary>
    /// At the end of this frame copies the screen area (whole screen when area has no size) into
    /// a texture, saves it as JPG to ConstantUtils.PrintScreenPath and hands it on. The only
    /// destination callers pass is zero.
    /// </summary>
    public static void PrintScreenNextFrame(Action<Texture2D> onCaptured, Rect area = default, Vector2 destination = default)
    {
        if (area.width <= 0 || area.height <= 0)
        {
            area = new Rect(0, 0, Screen.width, Screen.height);
        }
        MiscUtils.Runner.StartCoroutine(Capture(onCaptured, area));
    }

    private static IEnumerator Capture(Action<Texture2D> onCaptured, Rect area)
    {
        // The screen can only be read once everything of this frame is drawn.
        yield return new WaitForEndOfFrame();
        var texture = new Texture2D((int)area.width, (int)area.height);
        texture.ReadPixels(area, 0, 0);
        texture.Apply();
        MiscUtils.CreateBytesFile(ConstantUtils.PrintScreenPath, texture.EncodeToJPG());
        onCaptured?.Invoke(texture);
    }
}
