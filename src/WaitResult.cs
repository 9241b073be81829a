namespace ElriZo.Capture
{
    /// <summary>
    /// The outcome of a wait: the result code and message, and the event with its device when
    /// one came.
    /// </summary>
    public class WaitResult
    {
        public long code;
        public string message;
        public ICaptureEvent captureEvent;
        public ICaptureDevice captureDevice;
    }
}
