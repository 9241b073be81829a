using System;

namespace ElriZo.Capture
{
#if __ANDROID__
    abstract public class ICaptureDataSourceService
    {
        abstract public int ID { get; set; }
        abstract public int Flags { get; set; }
        abstract public int Status { get; set; }
        abstract public int Param { get; set; }
        abstract public String Name { get; }
    }
#endif
}
