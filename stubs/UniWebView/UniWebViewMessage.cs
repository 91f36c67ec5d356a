// Stand-in for the UniWebView plug-in's message type (UniWebViewMessage); written for this project, not the plug-in's code.
using System;
using System.Collections.Generic;

/// <summary>A URL of a registered scheme, split as scheme://path?key=value&amp;...</summary>
public class UniWebViewMessage
{
    public string RawMessage { get; private set; }
    public string Scheme { get; private set; }
    public string Path { get; private set; }
    public Dictionary<string, string> Args { get; private set; }

    public UniWebViewMessage(string rawMessage)
    {
        RawMessage = rawMessage ?? string.Empty;
        Args = new Dictionary<string, string>();
        var rest = RawMessage;
        var colon = rest.IndexOf(':');
        Scheme = colon > 0 ? rest.Substring(0, colon) : string.Empty;
        rest = colon > 0 ? rest.Substring(colon + 1).TrimStart('/') : rest;
        var query = rest.IndexOf('?');
        Path = Uri.UnescapeDataString(query >= 0 ? rest.Substring(0, query) : rest);
        if (query < 0)
        {
            return;
        }
        foreach (var pair in rest.Substring(query + 1).Split('&', StringSplitOptions.RemoveEmptyEntries))
        {
            var eq = pair.IndexOf('=');
            var key = Uri.UnescapeDataString(eq >= 0 ? pair.Substring(0, eq) : pair);
            Args[key] = eq >= 0 ? Uri.UnescapeDataString(pair.Substring(eq + 1).Replace('+', ' ')) : string.Empty;
        }
    }
}
