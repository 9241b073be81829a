using System;

namespace ElriZo.Capture
{
    /// <summary>
    /// A property of a client or a device: its id, its type, and the value member that the type
    /// names.
    /// </summary>
    public abstract class ICaptureProperty
    {
        public abstract int ID { get; set; }
        public abstract byte Type { get; set; }
        public abstract byte Byte { get; set; }
        public abstract int Ulong { get; set; }
        public abstract String String { get; set; }
        public abstract byte[] Array { get; set; }
        public abstract ICaptureDataSource DataSource { get; }
        public abstract ICaptureVersion Version { get; }
        public abstract object Context { get; set; }
    }
}
