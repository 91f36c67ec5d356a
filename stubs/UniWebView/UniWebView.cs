// Stand-in for the UniWebView plug-in's web view component (UniWebView); written for this project, not the plug-in's code.
// Nothing is rendered: the view keeps its URL, and the host drives it with Navigate.
using System;
using System.Collections.Generic;
using UnityEngine;

public class UniWebView : MonoBehaviour
{
    public delegate void MessageReceivedDelegate(UniWebView webView, UniWebViewMessage message);
    public delegate bool ShouldCloseDelegate(UniWebView webView);

    /// <summary>Raised when the page opens a URL whose scheme was added with AddUrlScheme.</summary>
    public event MessageReceivedDelegate OnMessageReceived;

    /// <summary>The host never asks to close the view, so its handlers are not kept.</summary>
    public event ShouldCloseDelegate OnShouldClose
    {
        add { }
        remove { }
    }

    private readonly HashSet<string> _schemes = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

    /// <summary>The page currently loaded.</summary>
    public string Url { get; private set; }

    public void SetAllowFileAccessFromFileURLs(bool flag)
    {
    }

    public void Load(string url)
    {
        Url = url;
    }

    public void Show()
    {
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
        if (_schemes.Contains(message.Scheme))
        {
            OnMessageReceived?.Invoke(this, message);
            return;
        }
        Url = url;
    }
}
