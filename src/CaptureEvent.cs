/*
 * Describes one capture event: an event ID, a data type, and payload slots for a byte, a long, a
 * byte array, a string, decoded data and device info, plus a result code. Values live in public
 * fields and are exposed read-only through the overridden properties.
 */
namespace ElriZo.Capture
{
    public class CaptureEvent : ICaptureEvent
    {
        public int eventID;
        public int dataType;
        public byte dataByte;
        public long dataLong;
        public byte[] dataArray;
        public string dataString;
        public ICaptureDecodedData dataDecodedData;
        public ICaptureDeviceInfo deviceInfo;
        public int result;

        /// <summary>
        /// Stores every argument as given except dataString. For example, passing null for
        /// dataString leaves DataString as "" rather than null.
        /// </summary>
        public CaptureEvent(
            int eventID,
            int dataType,
            byte dataByte,
            long dataLong,
            byte[] dataArray,
            string dataString,
            ICaptureDecodedData dataDecodedData,
            ICaptureDeviceInfo deviceInfo,
            int result)
        {
            this.eventID = eventID;
            this.dataType = dataType;
            this.dataByte = dataByte;
            this.dataLong = dataLong;
            this.dataArray = dataArray;

            // preset the value to an empty string for the string version of the c# API
            this.dataString = "";

            if (dataString != null)
            {
                // if the value has been set to a non null value, assign it
                this.dataString = dataString;
            }

            this.dataDecodedData = dataDecodedData;
            this.deviceInfo = deviceInfo;
            this.result = result;
        }

        /// <summary>
        /// Builds an empty event with the NONE event ID and data type constants. dataString stays
        /// null here, unlike with the full constructor.
        /// </summary>
        public CaptureEvent()
        {
            eventID = DeviceConstants.CAPTURE_EVENT_NONE;
            dataType = DeviceConstants.CAPTURE_EVENT_TYPE_NONE;
            dataLong = 0;
            dataString = null;
        }

        public override int EventID => eventID;

        public override int DataType => dataType;

        public override byte DataByte => dataByte;

        public override long DataLong => dataLong;

        public override byte[] DataArray => dataArray;

        /// <summary>
        /// Can be null for events made with the parameterless constructor, or after the public
        /// field is set to null.
        /// </summary>
        public override string DataString => dataString;

        public override ICaptureDecodedData DataDecodedData => dataDecodedData;

        public override ICaptureDeviceInfo DeviceInfo => deviceInfo;

        public override int Result => result;
    }
}
