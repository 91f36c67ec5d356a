// Stand-in for the UniWebView plug-in's web view component (UniWebView); written for this project, not the plug-in's code.
// Nothing is rendered: the view keeps its URL, and the host drives it with Navigate and RequestClose.
using System;
using System.Collections.Generic;
using UnityEngine;

public class UniWebView : MonoBehaviour
{
    public delegate void MessageReceivedDelegate(UniWebView webView, UniWebViewMessage message);
    public delegate bool ShouldCloseDelegate(UniWebView webView);

    /// <summary>Raised when the page opens a URL whose scheme was added with AddUrlScheme.</summary>
    public event MessageReceivedDelegate OnMessageReceived;

    /// <summary>Raised when the user asks to close the view; returning true closes it.</summary>
    public event ShouldCloseDelegate OnShouldClose;

    private readonly HashSet<string> _schemes = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

    /// <summary>The page currently loaded.</summary>
    public string Url { get; private set; }

    /// <summary>True between Show and Hide (or close).</summary>
    public bool IsShowing { get; private set; }

    public void SetAllowFileAccessFromFileURLs(bool flag)
    {
    }

    public void Load(string url)
    {
        Url = url;
    }

    public void Show()
    {
        IsShowing = true;
    }

    public void Hide()
    {
        IsShowing = false;
    }

    public void AddUrlScheme(string scheme)
    {
        _schemes.Add(scheme);
    }

    public void RemoveUrlScheme(string scheme)
    {
        _schemes.Remove(scheme);
    }

    public void CleanCache()
    {
    }

    /// <summary>Host side: the page goes to url. A registered scheme becomes a message; any other URL is loaded.</summary>
    public void Navigate(string url)
    {
        var message = new UniWebViewMessage(url);
        if (message.Scheme.Length > 0 && _schemes.Contains(message.Scheme))
        {
            OnMessageReceived?.Invoke(this, message);
            return;
        }
        Url = url;
    }

    /// <summary>Host side: the user asks to close (back button). Closes when no handler objects.</summary>
    public bool RequestClose()
    {
        var close = OnShouldClose == null || OnShouldClose(this);
        if (close)
        {
            IsShowing = false;
            Destroy(this);
        }
        return close;
    }
}
