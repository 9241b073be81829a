using System;

namespace ElriZo.Capture
{
#if __ANDROID__
    abstract public class ICaptureEventService
    {
        abstract public int EventID { get; }
        abstract public int DataType { get; }
        abstract public byte DataByte { get; }
        abstract public long DataLong { get; }
        abstract public byte[] DataArray { get; }
        abstract public String DataString { get; }
        abstract public ICaptureDecodedDataService DataDecodedData { get; }
        abstract public ICaptureDeviceInfoService DeviceInfo { get; }
    }
#endif
}
