namespace ElriZo.Capture
{
    /// <summary>
    /// A data source of a device is one of its symbologies: the ID, Flags, Status, Param and Name
    /// of ICaptureSymbology, whose Id, FlagsMask and StatusValues give their values. Param carries
    /// a value only when Flags holds DeviceConstants.CAPTURE_DATA_SOURCE_ON.
    /// </summary>
    public abstract class ICaptureDataSource : ICaptureSymbology
    {
    }
}
