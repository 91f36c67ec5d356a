using System;
using System.Collections;
using UnityEngine;

/// <summary>
/// UI helpers: clearing a list's items and taking a screenshot once the frame is drawn.
/// </summary>
public static class UIUtils
{
    // Runs the capture coroutines; rebuilt if the scene was cleared.
    private static CaptureRunner _runner;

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
    /// a texture at destination, saves it as JPG to ConstantUtils.PrintScreenPath and hands it on.
    /// </summary>
    public static void PrintScreenNextFrame(Action<Texture2D> onCaptured, Rect area = default, Vector2 destination = default)
    {
        if (_runner == null)
        {
            var go = new GameObject("UIUtils");
            UnityEngine.Object.DontDestroyOnLoad(go);
            _runner = go.AddComponent<CaptureRunner>();
        }
        if (area.width <= 0 || area.height <= 0)
        {
            area = new Rect(0, 0, Screen.width, Screen.height);
        }
        _runner.StartCoroutine(Capture(onCaptured, area, destination));
    }

    private static IEnumerator Capture(Action<Texture2D> onCaptured, Rect area, Vector2 destination)
    {
        // The screen can only be read once everything of this frame is drawn.
        yield return new WaitForEndOfFrame();
        var texture = new Texture2D((int)area.width, (int)area.height);
        texture.ReadPixels(area, (int)destination.x, (int)destination.y);
        texture.Apply();
        MiscUtils.CreateBytesFile(ConstantUtils.PrintScreenPath, texture.EncodeToJPG());
        onCaptured?.Invoke(texture);
    }

    private class CaptureRunner : MonoBehaviour
    {
    }
}
