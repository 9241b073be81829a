namespace ElriZo.Capture
{
    /// <summary>
    /// The SktDebug levels that the core's traces use.
    /// </summary>
    public static class DebugTraceLevel
    {
        public const int Info = SktDebug.DBGSKT_LEVEL.DBGSKT_TRACE;
        public const int Error = SktDebug.DBGSKT_LEVEL.DBGSKT_ERROR;
    }
}
