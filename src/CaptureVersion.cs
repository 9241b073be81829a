/*
 * Holds a four-part version number and a date with hour and minute; the public fields take the
 * values, and each read-only property of ICaptureVersion returns its matching field.
 */
namespace ElriZo.Capture
{
    /// <summary>
    /// Plain data holder for a version property; the core writes the public fields.
    /// </summary>
    public class CaptureVersion : ICaptureVersion
    {
        public int _dwMajor;
        public int _dwMiddle;
        public int _dwMinor;
        public int _dwBuild;
        /// <summary>
        /// The date and time parts are 16-bit shorts, while the version parts above are 32-bit
        /// ints.
        /// </summary>
        public short _wMonth;
        public short _wDay;
        public short _wYear;
        public short _wHour;
        public short _wMinute;

        public int dwMajor => _dwMajor;

        public int dwMiddle => _dwMiddle;

        public int dwMinor => _dwMinor;

        public int dwBuild => _dwBuild;

        public short wMonth => _wMonth;

        public short wDay => _wDay;

        public short wYear => _wYear;

        public short wHour => _wHour;

        public short wMinute => _wMinute;
    }
}
