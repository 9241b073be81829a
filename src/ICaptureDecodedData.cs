namespace ElriZo.Capture
{
    /// <summary>
    /// The data a device decoded, with the data source that read it. TagIdData is null unless the
    /// holder carries one.
    /// </summary>
    public abstract class ICaptureDecodedData
    {
        public abstract int DataSourceID { get; }

        public abstract string DataSourceName { get; }

        public abstract byte[] Data { get; }

        public virtual byte[] TagIdData => null;
    }
}
