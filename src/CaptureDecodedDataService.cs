/*
 * Immutable copy of decoded capture data built by ConvertService. The source ID, source name and
 * byte payload are set once in the constructor and only read afterwards.
 */
namespace ElriZo.Capture
{
    public class CaptureDecodedDataService : ICaptureDecodedDataService
    {
        private readonly int dataSourceID;
        private readonly string dataSourceName;
        private readonly byte[] data;
        public CaptureDecodedDataService(int dataSourceID, string dataSourceName, byte[] data)
        {
            this.dataSourceID = dataSourceID;
            this.dataSourceName = dataSourceName;
            if (data != null)
            {
                this.data = data;

            }
        }

        /// <summary>
        /// Returns the caller's array itself rather than a copy, so changes made by either side are
        /// visible to the other.
        /// </summary>
        public override byte[] Data
        {
            get
            {
                return data;
            }
        }

        public override int DataSourceID
        {
            get
            {
                return dataSourceID;
            }
        }

        public override string DataSourceName
        {
            get
            {
                return dataSourceName;
            }
        }
    }
}
