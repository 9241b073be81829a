using System;

namespace ElriZo.Capture
{
#if __ANDROID__
    abstract public class ICapturePropertyService
    {
        abstract public int ID { get; set; }
        abstract public byte Type { get; set; }
        abstract public byte Byte { get; set; }
        abstract public int Ulong { get; set; }
        abstract public String String { get; set; }
        abstract public byte[] Array { get; set; }
        abstract public ICaptureDataSourceService DataSource { get; set; }
        abstract public ICaptureVersionService Version { get; }
        abstract public object Context { get; set; }
    }
#endif
}
