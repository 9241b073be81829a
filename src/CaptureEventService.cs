/*
 * Immutable service-side snapshot of one capture event that holds the event ID, the data type and
 * a slot for every payload kind. ConvertService fills only the payload matching the data type and
 * passes an empty string or null for the rest, so DataType tells which getter holds the event's
 * content. DataByte and DataLong are set in every case.
 */
namespace ElriZo.Capture
{
    public class CaptureEventService : ICaptureEventService
    {
        private readonly int eventID;
        private readonly int dataType;
        private readonly byte dataByte;
        private readonly long dataLong;
        private readonly byte[] dataArray;
        private readonly string dataString;
        private readonly ICaptureDecodedDataService dataDecodedData;
        private readonly ICaptureDeviceInfoService deviceInfo;

        public CaptureEventService(int eventID, int dataType, byte dataByte, long dataLong, byte[] dataArray, string dataString,
                    ICaptureDecodedDataService dataDecodedData, ICaptureDeviceInfoService deviceInfo)
        {
            this.eventID = eventID;
            this.dataType = dataType;
            this.dataByte = dataByte;
            this.dataLong = dataLong;
            this.dataArray = dataArray;
            // A null string is normalized to an empty string, so DataString never returns null.
            // The other references, including dataArray, are stored as given and may be null.
            this.dataString = "";
            if(dataString != null)
            {
                this.dataString = dataString;
            }
            this.dataDecodedData = dataDecodedData;
            this.deviceInfo = deviceInfo;
        }

        public override int EventID
        {
            get
            {
                return eventID;
            }
        }

        public override int DataType
        {
            get
            {
                return dataType;
            }
        }

        public override byte DataByte
        {
            get
            {
                return dataByte;
            }
        }

        public override long DataLong
        {
            get
            {
                return dataLong;
            }
        }

        /// <summary>
        /// Returns the stored array reference itself, so callers share it with whoever built the
        /// event.
        /// </summary>
        public override byte[] DataArray
        {
            get
            {
                return dataArray;
            }
        }

        public override string DataString
        {
            get
            {
                return dataString;
            }
        }

        /// <summary>
        /// When built by ConvertService, this is null unless the event's data type was DecodedData.
        /// </summary>
        public override ICaptureDecodedDataService DataDecodedData
        {
            get
            {
                return dataDecodedData;
            }
        }

        public override ICaptureDeviceInfoService DeviceInfo
        {
            get
            {
                return deviceInfo;
            }
        }
    }
}
