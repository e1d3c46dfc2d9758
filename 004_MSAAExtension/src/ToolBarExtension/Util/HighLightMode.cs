namespace Oracle.GALDELIX.OpenScript.IEToolBar.MSAAExtension.Util
{
    /// <summary>
    /// What a screen highlight shows: an object captured for the IDE (green) or one played back (red).
    /// </summary>
    public enum HighLightMode
    {
        Capture,
        Playback
    }
}
