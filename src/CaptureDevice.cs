namespace ElriZo.Capture
{
    using System;
    using System.Threading;
    using System.Threading.Tasks;

    public class CaptureDevice : ICaptureDevice
    {
        public ICaptureDevice device;

        private ICaptureDeviceInfo deviceInfo;
        private Capture coreCapture;

        /// <summary>
        /// Leaves device null until SetCaptureService is called. OpenAsync and CloseAsync return
        /// -19 while it is null.
        /// </summary>
        public CaptureDevice()
        { }

        /// <summary>
        /// The factory picks which device class backs this wrapper for the given capture.
        /// </summary>
        public CaptureDevice(ICapture capture)
        {
            // creates the Custom or Default Device class
            device = SktClassFactory.createDeviceInstance(capture);
        }

        /// <summary>
        /// Wraps an existing device as is, with no factory call.
        /// </summary>
        public CaptureDevice(ICaptureDevice device) => this.device = device;

        public override string Guid => device.Guid;

        public override ICaptureDeviceInfo DeviceInfo 
        { 
            get
            {
                // Fetched once on first read and cached, so later changes in device.DeviceInfo are
                // not seen. Assigning null makes the next read fetch it again.
                if (deviceInfo == null)
                {
                    deviceInfo = device.DeviceInfo;
                }
                return deviceInfo;
            }

            set => deviceInfo = value;
        }

        /// <summary>
        ///   Task Open(AppInfo) will prepare the CaptureSDK with this AppInfo.
        ///   When the returned task indicates it is finished, the CaptureSDK has
        ///   evaluated the AppInfo to make sure it is authenticated.  If no error is
        ///   returned the user application can call CaptureSDK APIs that require this AppInfo.
        ///   It is important to note that the Task indicating the operation is finished doesn't
        ///   mean the physical communication with the scanner is initiated. For this the
        ///   Reset command has to be called afterward.
        /// </summary>
        /// <param name="strAppInfoOrDeviceGuid">
        ///   REQUIRED. The Guid assigned to the CaptureDevice.
        /// </param>
        /// <param name="cancellationToken">
        ///   An optional task cancellation that would cancel the Open
        ///   task if the CancellationTOken is cancelled.
        /// </param>
        public override Task<long> OpenAsync(string strAppInfoOrDeviceGuid, CancellationToken cancellationToken = new CancellationToken())
        {
            // Reports -19 through a task instead of throwing, so callers always get a Task<long>
            // to await.
            if (device == null)
            {
                return Task.Run(() =>
                {
                    System.Diagnostics.Debug.WriteLine("null device value");
                    return -19L;
                });
            }

            return device.OpenAsync(strAppInfoOrDeviceGuid, cancellationToken);
        }

        public override Task<long> CloseAsync(CancellationToken cancellationToken = new CancellationToken())
        {
            // Same null handling as OpenAsync: the result is -19.
            if (device == null)
            {
                return Task.Run(() =>
                {
                    System.Diagnostics.Debug.WriteLine("null device value");
                    return -19L;
                });
            }

            return device.CloseAsync(cancellationToken);
        }

        /// <summary>
        ///   Gets a DeviceProperty from the CaptureSDK when a physical device is connected
        ///   to it.
        /// </summary>
        /// <param name="captureProperty">
        ///   REQUIRED. The property holding the ID of the requested property.
        ///   Specified ID has to be valid for the target device class.
        ///   The property ID and the device class can be valid but if the target device
        ///   class doesn't handle the specified property, SKTERROR_PROPERTY_NOT_HANDLED is reported.
        ///   If the Capture doesn't handle the property at all, the function will fail
        ///   and reports SKTERROR_PROPERTY_NOT_SUPPORTED right away without any timeout incurred.
        /// </param>
        /// <param name="cancellationToken">
        ///   A task cancellation that would cancel the property get task
        ///   if the CancellationTOken is cancelled.  If this
        ///   parameter is not specified, the property get function
        ///   cannot be cancelled.
        /// </param>
        public override Task<PropertyResult> GetPropertyAsync(ICaptureProperty captureProperty, CancellationToken cancellationToken = new CancellationToken())
        {
            // The continuation reads res.Result, so a faulted or cancelled device task makes this
            // task fault with AggregateException.
            return device.GetPropertyAsync(captureProperty, cancellationToken).ContinueWith((res) =>
            {
                return new PropertyResult { Message = res.Result.Message, Result = res.Result.Result, Property = res.Result.Property };
            });
        }

        public void SetCaptureService(ICapture captureService)
        {
            // The cast throws InvalidCastException for any ICapture that is not a Capture. The new
            // device is built from the inner captureCore, not from the wrapper, and it replaces
            // any device set before.
            coreCapture = (Capture)captureService;
            device = SktClassFactory.createDeviceInstance(coreCapture.captureCore);
        }

        /// <summary>
        ///   Sets a DeviceProperty to the CaptureSDK when a physical device is connected
        ///   to it.
        /// </summary>
        /// <param name="captureProperty">
        ///   REQUIRED. The DeviceProperty to be set.
        ///   The property ID in the DeviceProperty has to be valid for the target device_class.
        ///   The property ID and the device class can be valid but if the target device_class
        ///   doesn't handle the specified property, SKTERROR_PROPERTY_NOT_HANDLED is reported.
        ///   If the Capture doesn't handle the property at all, the function will fail
        ///   and reports SKTERROR_PROPERTY_NOT_SUPPORTED right away without any timeout incurred.
        /// </param>
        /// <param name="cancellationToken">
        ///   A task cancellation that would cancel the property
        ///   set task if the CancellationTOken is cancelled.
        ///   If this parameter is not specified, the property set
        ///   function cannot be cancelled.
        /// </param>
        public override Task<PropertyResult> SetPropertyAsync(ICaptureProperty captureProperty, CancellationToken cancellationToken = new CancellationToken())
        {
            // Same result copying and fault behaviour as GetPropertyAsync.
            return device.SetPropertyAsync(captureProperty, cancellationToken).ContinueWith((res) =>
            {
                return new PropertyResult { Message = res.Result.Message, Result = res.Result.Result, Property = res.Result.Property };
            });
        }
    }
}
