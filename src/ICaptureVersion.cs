using System;
namespace ElriZo.Capture
{
    /// <summary>
    /// Read-only version and build-time description of the capture service; clients compare
    /// dwMajor, dwMiddle, dwMinor and dwBuild in that order, while date and time parts are shorts
    /// and carry no checks here against out-of-range values.
    /// </summary>
    public interface ICaptureVersion
    {
        /// <summary>
        /// Major Version
        /// </summary>
        int dwMajor { get; }
        /// <summary>
        /// Middle Version
        /// </summary>
        int dwMiddle { get; }
        /// <summary>
        /// Minor Version
        /// </summary>
        int dwMinor { get; }
        /// <summary>
        /// Internal build version
        /// </summary>
        int dwBuild { get; }
        /// <summary>
        /// Build month
        /// </summary>
        short wMonth { get; }
        /// <summary>
        /// Build day
        /// </summary>
        short wDay { get; }
        /// <summary>
        /// Build Year
        /// </summary>
        short wYear { get; }
        /// <summary>
        /// Build hour in military time
        /// </summary>
        short wHour { get; }
        /// <summary>
        /// Build minute
        /// </summary>
        short wMinute { get; }
    }
}
