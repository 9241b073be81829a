/*
 * Describes a device by its Guid, name and type. The constructor fixes these values in private
 * fields, and read-only properties expose them.
 */
namespace ElriZo.Capture
{
    public class CaptureDeviceInfo : ICaptureDeviceInfo
    {
        private string guid;
        private string name;
        private int type;

        public CaptureDeviceInfo(string guid, string name, int type)
        {
            this.guid = guid;
            this.name = name;
            this.type = type;
        }

        public override string Guid => guid;

        public override string Name => name;

        public override int Type => type;
    }
}
