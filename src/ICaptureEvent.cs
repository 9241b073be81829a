/*
 * This is the abstract event from the service. CaptureDataType names the four DataType values that
 * callers test against: string, array, decoded data and device info. It copies them from
 * DeviceConstants' event types 4, 3, 5 and 6, so a comparison with either set gives the same
 * answer.
 */
namespace ElriZo.Capture
{
    /// <summary>
    /// An event from the service; DataType says which data member carries its value.
    /// </summary>
    public abstract class ICaptureEvent
    {
        public class CaptureDataType
        {
            public const int String = DeviceConstants.CAPTURE_EVENT_TYPE_STRING;
            public const int Array = DeviceConstants.CAPTURE_EVENT_TYPE_ARRAY;
            public const int DecodedData = DeviceConstants.CAPTURE_EVENT_TYPE_DECODED_DATA;
            public const int DeviceInfo = DeviceConstants.CAPTURE_EVENT_TYPE_DEVICE_INFO;
        }

        public abstract int EventID { get; }
        public abstract int DataType { get; }
        public abstract byte DataByte { get; }
        public abstract long DataLong { get; }
        public abstract byte[] DataArray { get; }
        public abstract string DataString { get; }
        public abstract ICaptureDecodedData DataDecodedData { get; }
        public abstract ICaptureDeviceInfo DeviceInfo { get; }
        public abstract int Result { get; }
    }
}
