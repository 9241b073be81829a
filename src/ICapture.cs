/*
 * Defines the core capture contract and the service-facing interfaces that wrap it. The abstract
 * ICapture adds an event channel and event waiting to an ICaptureDevice, so one object acts as
 * both the connection and a device. The service interfaces mirror those calls but return
 * service-side result types, so callers never handle core property or event objects directly.
 */
using System;
using System.Threading.Tasks;
using System.Threading;

namespace ElriZo.Capture
{
    #region Objects
    /// <summary>
    /// A client of the Capture service: a device that also owns the event channel.
    /// </summary>
    public abstract class ICapture : ICaptureDevice
    {
        /// <summary>
        /// Carries the device and event passed to OnCaptureEvent unchanged, so either may be null
        /// if the subclass passes null.
        /// </summary>
        public class CaptureEventArgs : EventArgs
        {
            public ICaptureDevice captureDevice;
            public ICaptureEvent captureEvent;
        }

        public event EventHandler<CaptureEventArgs> CaptureEvent;

        /// <summary>
        /// Subclasses call this to raise CaptureEvent; the sender argument is forwarded as given
        /// rather than fixed to this. With no subscribers, nothing happens.
        /// </summary>
        protected void OnCaptureEvent(object sender, ICaptureDevice captureDevice, ICaptureEvent captureEvent)
        {
            CaptureEvent?.Invoke(sender, new CaptureEventArgs { captureDevice = captureDevice, captureEvent = captureEvent });
        }

        public abstract bool DoNotUseWebSocket { get; set; }

        /// <summary>
        /// Subclasses define what the timeout means and what a WaitResult holds when it expires or
        /// is cancelled.
        /// </summary>
        public abstract Task<WaitResult> WaitForCaptureEventAsync(int ulTimeout, CancellationToken cancellationToken = default(CancellationToken));
    }

    public interface ICaptureVersionService
    {
        int dwMajor { get; }
        int dwMiddle { get; }
        int dwMinor { get; }
        int dwBuild { get; }
        short wMonth { get; }
        short wDay { get; }
        short wYear { get; }
        short wHour { get; }
        short wMinute { get; }
    }
    /// <summary>
    /// SetCaptureService must run before any other member is used, since it binds the device to a
    /// capture connection.
    /// </summary>
    public interface ICaptureDeviceService
    {
        void SetCaptureService(ICaptureService capture);

        string Guid { get; }
        ICaptureDeviceInfoService DeviceInfo { get; set; }
        Task<long> OpenAsync(string strAppInfoOrDeviceGuid, CancellationToken cancellationToken = default(CancellationToken));
        Task<long> CloseAsync(CancellationToken cancellationToken = default(CancellationToken));

        Task<IPropertyResultService> SetPropertyAsync(ICapturePropertyService captureProperty, CancellationToken cancellationToken = default(CancellationToken));
        Task<IPropertyResultService> GetPropertyAsync(ICapturePropertyService captureProperty, CancellationToken cancellationToken = default(CancellationToken));
    }

    /// <summary>
    /// Has no Guid or DeviceInfo, unlike ICaptureDeviceService. Events arrive either through
    /// MainCaptureEvent or by polling WaitForCaptureEventAsync.
    /// </summary>
    public interface ICaptureService
    {
        bool DoNotUseWebSocket { get; set; }
        Task<long> OpenAsync(string strAppInfoOrDeviceGuid, CancellationToken cancellationToken = default(CancellationToken));
        Task<long> CloseAsync(CancellationToken cancellationToken = default(CancellationToken));
        Task<IPropertyResultService> SetPropertyAsync(ICapturePropertyService captureProperty, CancellationToken cancellationToken = default(CancellationToken));
        Task<IPropertyResultService> GetPropertyAsync(ICapturePropertyService captureProperty, CancellationToken cancellationToken = default(CancellationToken));
        Task<WaitResultService> WaitForCaptureEventAsync(int ulTimeout, CancellationToken cancellationToken = default(CancellationToken));
        event EventHandler<CaptureEventServiceArgs> MainCaptureEvent;
    }
    #endregion Objects


    #region Property Results Service
    public interface IPropertyResultService
    {
        long Result { get; set; }
        String Message { get; set; }

        ICapturePropertyService Property { get; set; }

        bool IsSuccessful();
    }
    #endregion
}
