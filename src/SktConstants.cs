namespace ElriZo.Capture
{
    /// <summary>
    /// Property types as the service numbers them; DeviceConstants gives the same kinds the same
    /// values.
    /// </summary>
    public static class SktConstants
    {
        public const int SKTCLASS_PROPERTY_TYPE_BYTE = 1;
        public const int SKTCLASS_PROPERTY_TYPE_ULONG = 2;
        public const int SKTCLASS_PROPERTY_TYPE_STRING = 3;
        public const int SKTCLASS_PROPERTY_TYPE_BYTEARRAY = 4;
        public const int SKTCLASS_PROPERTY_TYPE_VERSION_V2 = 5;
    }
}
