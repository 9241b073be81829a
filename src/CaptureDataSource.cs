/*
 * Holds a data source's ID, flags, status and parameter as settable values, plus a name that Name
 * exposes read-only; the name comes from a constructor or the public field.
 */
namespace ElriZo.Capture
{
    public class CaptureDataSource : ICaptureDataSource
    {
        public int _ID;
        public int _Flags;
        public int _Status;
        public int _Param;
        public string _Name;

        /// <summary>
        /// Starts with an empty name. The other constructor stores its argument as given, null
        /// included.
        /// </summary>
        public CaptureDataSource() => _Name = string.Empty;

        public CaptureDataSource(string name) => _Name = name;

        public override int ID
        {
            get => _ID;
            set => _ID = value;
        }

        public override int Flags
        {
            get => _Flags;
            set => _Flags = value;
        }

        public override int Status
        {
            get => _Status;
            set => _Status = value;
        }

        public override int Param
        {
            get => _Param;
            set => _Param = value;
        }

        public override string Name => _Name;
    }
}
