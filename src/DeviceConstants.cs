/*
 * These are the numeric codes shared by properties and events: property types, event ids and event
 * data types. The byte, ulong, string and byte-array property types take their values from
 * SktConstants, while NONE and DATA_SOURCE are fixed here. Event types 3 to 6 are the ones
 * ICaptureEvent.CaptureDataType exposes.
 */
namespace ElriZo.Capture
{
    public static class DeviceConstants
    {
        public const int CAPTURE_PROPERTY_TYPE_NONE = 0;
        public const int CAPTURE_PROPERTY_TYPE_BYTE = SktConstants.SKTCLASS_PROPERTY_TYPE_BYTE;
        public const int CAPTURE_PROPERTY_TYPE_ULONG = SktConstants.SKTCLASS_PROPERTY_TYPE_ULONG;
        public const int CAPTURE_PROPERTY_TYPE_STRING = SktConstants.SKTCLASS_PROPERTY_TYPE_STRING;
        public const int CAPTURE_PROPERTY_TYPE_BYTEARRAY = SktConstants.SKTCLASS_PROPERTY_TYPE_BYTEARRAY;
        /// <summary>
        /// The value 6 sits above SktConstants' version type, which is 5.
        /// </summary>
        public const int CAPTURE_PROPERTY_TYPE_DATA_SOURCE = 6;

        public const int CAPTURE_EVENT_NONE = 0;
        public const int CAPTURE_EVENT_CLOSE = 1;
        public const int CAPTURE_EVENT_ERROR = 2;

        public const int CAPTURE_EVENT_TYPE_NONE = 0;
        public const int CAPTURE_EVENT_TYPE_BYTE = 1;
        public const int CAPTURE_EVENT_TYPE_LONG = 2;
        public const int CAPTURE_EVENT_TYPE_ARRAY = 3;
        public const int CAPTURE_EVENT_TYPE_STRING = 4;
        public const int CAPTURE_EVENT_TYPE_DECODED_DATA = 5;
        public const int CAPTURE_EVENT_TYPE_DEVICE_INFO = 6;

        /// <summary>
        /// The Flags bit of a data source that says its Param carries a value.
        /// </summary>
        public const int CAPTURE_DATA_SOURCE_ON = ICaptureSymbology.FlagsMask.kParam;
    }
}
