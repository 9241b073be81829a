/*
 * Holds a client handle that callers can set but cannot read back through this class.
 */
namespace ElriZo.Capture
{
    public class AndroidExtension
    {
        private static long _clientHandle;

        public static long ClientHandle
        {
            set { _clientHandle = value; }
        }
    }
}
