/*
 * Carries one decoded-data result: the data source's ID and name, the data bytes and the tag ID
 * bytes. They are filled through public fields and exposed read-only.
 */
namespace ElriZo.Capture
{
    public class CaptureDecodedData : ICaptureDecodedData
    {
        public int dataSourceID;
        public string dataSourceName;
        public byte[] data;
        public byte[] tagIdData;

        public override int DataSourceID => dataSourceID;

        public override string DataSourceName => dataSourceName;

        public override byte[] Data => data;

        public override byte[] TagIdData => tagIdData;
    }
}
