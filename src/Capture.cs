namespace ElriZo.Capture
{
    using System.Threading;
    using System.Threading.Tasks;

    /// <summary>
    ///   Capture is the single point of contact to the CaptureSDK.
    ///   When a client wants to communicate with the CaptureSDK, it must call the Open(appInfo) with
    ///   its own struct with the required keys to identify it and the protocol it is requesting.
    ///   Once done with the CaptureSDK, the client application must call Close() to allow other clients
    ///   to communicate with the CaptureSDK.
    /// </summary>
    public class Capture : ICapture
    {
        /// <summary>
        /// Built once per Capture by the factory. Every API call on this class is forwarded to it.
        /// </summary>
        public ICapture captureCore;
        private ICaptureDevice captureDevice;

        public Capture()
        {
            captureCore = SktClassFactory.createCaptureInstance();
            captureDevice = captureCore;
            // The subscription re-raises core events through this wrapper, so handlers of
            // CaptureEvent see this Capture as the sender.
            captureCore.CaptureEvent += CaptureCore_CaptureEvent;
        }

        /// <summary>
        /// Defaults to true. It is separate from DoNotUseWebSocket, which reads and writes the
        /// core's own flag.
        /// </summary>
        internal bool _usingWebsocket = true;
        public event System.EventHandler<ICapture.CaptureEventArgs> CaptureEvent;

        public override ICaptureDeviceInfo DeviceInfo
        {
            get => captureDevice.DeviceInfo;

            // DeviceInfo is read-only on this class, and assigning it always throws
            // NotSupportedException.
            set => throw new System.NotSupportedException();
        }

        public override string Guid => captureCore.Guid;

        /// <summary>
        /// Forwards the core's event arguments unchanged and only swaps the sender for this
        /// wrapper.
        /// </summary>
        private void CaptureCore_CaptureEvent(object sender, ICapture.CaptureEventArgs e)
        {
            // With no subscribers the event is dropped silently.
            CaptureEvent?.Invoke(this, e);
        }

        public override bool DoNotUseWebSocket
        {
            get => captureCore.DoNotUseWebSocket;
            set => captureCore.DoNotUseWebSocket = value;
        }

        /// <summary>
        ///   Task version of WaitForCaptureEvent() so this function returns right away and return the result
        ///   of WaitForCaptureEvent() when it is done.
        /// </summary>
        /// <param name="ulTimeout">The maximum duration in millisecond with no event to occur before the function returns with no event. If ulTimeout is 0, this function will wait indefinetely until an event occurs or the CancellationToken is cancelled.</param>
        /// <param name="cancellationToken">A CancellationToken to monitor when this task is cancelled</param>
        /// <returns>Task containing the result from the WaitForCaptureEvent() API.</returns>
        public override Task<WaitResult> WaitForCaptureEventAsync(int ulTimeout, CancellationToken cancellationToken = new CancellationToken())
        {
            // The continuation runs whether the core task succeeds, faults or is cancelled.
            // Reading res.Result on a faulted or cancelled task throws AggregateException, so the
            // returned task faults instead of showing as cancelled.
            return captureCore.WaitForCaptureEventAsync(ulTimeout, cancellationToken).ContinueWith((res) =>
            {
                return new WaitResult { captureDevice = res.Result.captureDevice, code = res.Result.code, message = res.Result.message, captureEvent = res.Result.captureEvent };
            });
        }

        /// <summary>
        ///   Open Task will prepare the CaptureSDK with this AppInfo.
        ///   When the returned task indicates it is finished, the CaptureSDK has
        ///   evaluated the AppInfo to make sure it is authenticated.  If no error is
        ///   returned the user application can call CaptureSDK APIs that require this AppInfo.
        ///   It is important to note that the Task indicating the operation is finished doesn't
        ///   mean the physical communication with the scanner is initiated. For this the
        ///   ResetAsync task has to be called afterward.
        /// </summary>
        /// <param name="strAppInfoOrDeviceGuid">REQUIRED. Either an Application information defining the Developer Id, the App Id, the AppKey and the protocol the app is using, or the device clientGuid the CaptureSDK needs to open to finish the registration of a new device.</param>
        /// <param name="cancellationToken">An optional task cancellation that would cancel the returned task if the CancellationToken is cancelled.</param>
        public override Task<long> OpenAsync(string strAppInfoOrDeviceGuid, CancellationToken cancellationToken = new CancellationToken())
        {
            // Passed straight through, so the core's task, its result code and its cancellation
            // state reach the caller unchanged.
            return captureCore.OpenAsync(strAppInfoOrDeviceGuid, cancellationToken);
        }

        public override Task<long> CloseAsync(CancellationToken cancellationToken = new CancellationToken())
        {
            return captureCore.CloseAsync(cancellationToken);
        }

        public override Task<PropertyResult> SetPropertyAsync(ICaptureProperty captureProperty, CancellationToken cancellationToken = new CancellationToken())
        {
            // Copies the core's result into a new PropertyResult. As with
            // WaitForCaptureEventAsync, a faulted or cancelled core task makes this task fault
            // with AggregateException.
            return captureCore.SetPropertyAsync(captureProperty, cancellationToken).ContinueWith((res) =>
             {
                 return new PropertyResult { Message = res.Result.Message, Result = res.Result.Result, Property = res.Result.Property };
             });
        }

        public override Task<PropertyResult> GetPropertyAsync(ICaptureProperty captureProperty, CancellationToken cancellationToken = new CancellationToken())
        {
            return captureCore.GetPropertyAsync(captureProperty, cancellationToken).ContinueWith((res) =>
            {
                return new PropertyResult { Message = res.Result.Message, Result = res.Result.Result, Property = res.Result.Property };
            });
        }
    }
}
