// Stand-in for the UniWebView plug-in's message type (UniWebViewMessage); written for this project, not the plug-in's code.

/// <summary>A URL of a registered scheme; the scripts read only its scheme.</summary>
public class UniWebViewMessage
{
    public string Scheme { get; private set; }

    public UniWebViewMessage(string rawMessage)
    {
        int colon = rawMessage.IndexOf(':');
        Scheme = colon > 0 ? rawMessage.Substring(0, colon) : string.Empty;
    }
}
