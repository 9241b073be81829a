using System.Threading;
using System.Threading.Tasks;

namespace ElriZo.Capture
{
    /// <summary>
    /// What a client and each device opened through it answer to: open, close, and get or set a
    /// property.
    /// </summary>
    public abstract class ICaptureDevice
    {
        public abstract string Guid { get; }
        public abstract ICaptureDeviceInfo DeviceInfo { get; set; }

        public abstract Task<long> OpenAsync(string strAppInfoOrDeviceGuid, CancellationToken cancellationToken = default(CancellationToken));
        public abstract Task<long> CloseAsync(CancellationToken cancellationToken = default(CancellationToken));
        public abstract Task<PropertyResult> SetPropertyAsync(ICaptureProperty captureProperty, CancellationToken cancellationToken = default(CancellationToken));
        public abstract Task<PropertyResult> GetPropertyAsync(ICaptureProperty captureProperty, CancellationToken cancellationToken = default(CancellationToken));
    }
}
