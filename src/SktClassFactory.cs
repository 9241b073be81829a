namespace ElriZo.Capture
{
    /// <summary>
    /// Makes the objects behind the public classes: a client core, a device core of a client, and
    /// an empty property.
    /// </summary>
    public static class SktClassFactory
    {
        public static ICapture createCaptureInstance()
        {
            return new CaptureCore();
        }

        public static ICaptureDevice createDeviceInstance(ICapture capture)
        {
            return new CaptureCore(capture);
        }

        /// <summary>
        /// The data source and version are there from the start, since results are written into
        /// them.
        /// </summary>
        public static ICaptureProperty createCaptureProperty()
        {
            return new CaptureProperty { _DataSource = new CaptureDataSource(), _Version = new CaptureVersion() };
        }
    }
}
