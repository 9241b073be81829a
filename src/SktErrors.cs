namespace ElriZo.Capture
{
    /// <summary>
    /// Result codes: 0 and above are successes, and only SKTSUCCESS_CODE carries an event or a
    /// value; the errors are negative.
    /// </summary>
    public static class SktErrors
    {
        public const int SKTSUCCESS_CODE = 0;

        public const int SKTERR_FAILED_TO_CONNECT_SERVER = -101;
        public const int SKTERR_INVALID_JSON_RESULT = -102;
        public const int SKTERR_SERVER_NOT_RUNNING = -103;
        public const int SKTERR_WEB_SOCKET_NOT_SUPPORTED = -104;
        public const int SKTERR_LONGPOLLING_WAIT_FAILED = -105;
        public const int SKTERR_INVALID_OPERATION_FOR_THIS_OBJECT = -106;

        public static bool SKTSUCCESS(long result)
        {
            return result >= SKTSUCCESS_CODE;
        }
    }
}
