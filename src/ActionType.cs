namespace BelsaRen
{
    /// <summary>
    /// What the window's action button does, kept in its Tag.
    /// </summary>
    public enum ActionType
    {
        Launch,
        RetryDownload,
        PackLogs
    }
}
