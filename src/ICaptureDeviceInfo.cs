/*
 * Read-only identity of a device: its guid, name and numeric type.
 */
namespace ElriZo.Capture
{
    public abstract class ICaptureDeviceInfo
    {
        public abstract string Guid { get; }

        public abstract string Name { get; }

        public abstract int Type { get; }
    }
}
