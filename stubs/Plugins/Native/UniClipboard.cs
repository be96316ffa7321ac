// Stand-in for the UniClipboard plug-in (global static class UniClipboard): the device clipboard,
// kept in memory for the run.
public static class UniClipboard
{
    static string text = string.Empty;

    public static void SetText(string str)
    {
        text = str ?? string.Empty;
        UnityEngine.Debug.Log("[UniClipboard] copied \"" + text + "\"");
    }

    public static string GetText()
    {
        return text;
    }

    internal static void ResetStandIn()
    {
        text = string.Empty;
    }
}
