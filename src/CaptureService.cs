using System;
using System.Threading.Tasks;
using System.Threading;

namespace ElriZo.Capture
{
    #region Services
    public class WaitResultService
    {
        public long code;
        public string message;

        public ICaptureEventService captureEvent;
        public ICaptureDeviceService captureDevice;
    }

    public class CaptureEventServiceArgs : EventArgs
    {
        public ICaptureDeviceService captureDevice;
        public ICaptureEventService captureEvent;
    }
    #endregion

    #region SktClassFactoryService
    public static class SktClassFactoryService
    {
        private static CaptureService _captureService = new CaptureService();
        private static CapturePropertyService _capturePropertyService = new CapturePropertyService();
        private static CaptureDeviceService _captureDeviceService = new CaptureDeviceService();
        public static ICaptureService createCaptureInstance()
        {
            _captureService = new CaptureService();
            return _captureService;
        }
        public static ICapturePropertyService createCaptureProperty()
        {
            _capturePropertyService = new CapturePropertyService();
            return _capturePropertyService;
        }

        public static ICaptureDeviceService createDeviceInstance(ICaptureService capture)
        {
            _captureDeviceService = new CaptureDeviceService();
            _captureDeviceService.SetCaptureService(capture);
            return _captureDeviceService;
        }
    }
    #endregion

    #region CaptureDeviceService
    public class CaptureDeviceService : ICaptureDeviceService
    {
        #region Constructors

        public CaptureDeviceService()
        {
        }
        public CaptureDeviceService(ICapture capture)
        {
            device = SktClassFactory.createDeviceInstance(capture);
        }

        public CaptureDeviceService(ICaptureDevice device)
        {
            this.device = device;
        }
        #endregion

        #region Methods
        public string Guid => device.Guid;

        public ICaptureDeviceInfoService DeviceInfo
        {
            get
            {
                if (deviceInfo == null)
                {
                    deviceInfo = ConvertService.DeviceInfoToService(device.DeviceInfo);
                }
                return deviceInfo;
            }
            set
            {
                deviceInfo = value;
            }
        }

        public Task<long> OpenAsync(string strAppInfoOrDeviceGuid, CancellationToken cancellationToken = default(CancellationToken))
        {
            if (device == null)
            {
                return Task.Run(() => -19L);
            }
            return device.OpenAsync(strAppInfoOrDeviceGuid, cancellationToken);
        }

        public Task<long> CloseAsync(CancellationToken cancellationToken = default(CancellationToken))
        {
            if (device == null)
            {
                return Task.Run(() => -19L);
            }
            return device.CloseAsync(cancellationToken);
        }

        public Task<IPropertyResultService> GetPropertyAsync(ICapturePropertyService captureProperty, CancellationToken cancellationToken = default(CancellationToken))
        {
            ICaptureProperty property = ConvertService.PropertyFromService(captureProperty);
            return device.GetPropertyAsync(property, cancellationToken)
                .ContinueWith<IPropertyResultService>((Task<PropertyResult> res) =>
                {
                    return new PropertyResultService()
                    {
                        Message = res.Result.Message,
                        Result = res.Result.Result,
                        Property = ConvertService.PropertyToService(res.Result.Property)
                    };
                });
        }

        public void SetCaptureService(ICaptureService captureService)
        {
            coreCapture = (CaptureService)captureService;
            device = SktClassFactory.createDeviceInstance(coreCapture.captureCore);
        }

        public Task<IPropertyResultService> SetPropertyAsync(ICapturePropertyService captureProperty, CancellationToken cancellationToken = default(CancellationToken))
        {
            ICaptureProperty property = ConvertService.PropertyFromService(captureProperty);
            return device.SetPropertyAsync(property, cancellationToken)
                .ContinueWith<IPropertyResultService>((Task<PropertyResult> res) =>
                {
                    return new PropertyResultService()
                    {
                        Message = res.Result.Message,
                        Result = res.Result.Result,
                        Property = ConvertService.PropertyToService(res.Result.Property)
                    };
                });
        }
        #endregion

        #region Data members
        public ICaptureDevice device;
        private ICaptureDeviceInfoService deviceInfo;
        CaptureService coreCapture;
        #endregion
    }
    #endregion

    #region CaptureService
    public class CaptureService : ICaptureService
    {
        #region Constructors
        public CaptureService()
        {
            captureCore = SktClassFactory.createCaptureInstance();
            captureDevice = captureCore;
            captureCore.CaptureEvent += CaptureCore_CaptureEvent;
        }

        private void CaptureCore_CaptureEvent(object sender, ICapture.CaptureEventArgs e)
        {
            CaptureEventServiceArgs eventService = new CaptureEventServiceArgs();
            try
            {
                eventService = ConvertService.CaptureEventArgsToService(e);
            }
            catch(Exception)
            {
            }
            MainCaptureEvent?.Invoke(this, eventService);
        }
        #endregion

        #region Methods or Properties
        public bool DoNotUseWebSocket
        {
            get 
            { 
                return captureCore.DoNotUseWebSocket; 
            }
            set 
            { 
                captureCore.DoNotUseWebSocket = value; 
            }
        }
        public ICaptureDeviceInfoService DeviceInfo
        {
            get
            {
                return ConvertService.DeviceInfoToService(captureDevice.DeviceInfo);
            }
            set
            {
                throw new NotSupportedException();
            }
        }
        
        public string Guid => captureCore.Guid;

        public Task<WaitResultService> WaitForCaptureEventAsync(int ulTimeout, CancellationToken cancellationToken = default(CancellationToken))
        {
            return captureCore.WaitForCaptureEventAsync(ulTimeout, cancellationToken)
                .ContinueWith<WaitResultService>((Task<WaitResult> res) =>
                {
                    return new WaitResultService()
                    {
                        captureDevice = ConvertService.CaptureDeviceToService(res.Result.captureDevice),
                        code = res.Result.code,
                        message = res.Result.message,
                        captureEvent = ConvertService.CaptureEventToService(res.Result.captureEvent)
                    };
                });
        }
        public Task<long> OpenAsync(string strAppInfoOrDeviceGuid, CancellationToken cancellationToken = default(CancellationToken))
        {
            return captureCore.OpenAsync(strAppInfoOrDeviceGuid, cancellationToken);
        }
        public Task<long> CloseAsync(CancellationToken cancellationToken = default(CancellationToken))
        {
            return captureCore.CloseAsync(cancellationToken);
        }
        public Task<IPropertyResultService> SetPropertyAsync(ICapturePropertyService captureProperty, CancellationToken cancellationToken = default(CancellationToken))
        {
            ICaptureProperty property = ConvertService.PropertyFromService(captureProperty);
            return captureCore.SetPropertyAsync(property, cancellationToken)
                .ContinueWith<IPropertyResultService>((Task<PropertyResult> res) =>
                {
                    return new PropertyResultService()
                    {
                        Message = res.Result.Message,
                        Result = res.Result.Result,
                        Property = ConvertService.PropertyToService(res.Result.Property)
                    };
                });
        }
        public Task<IPropertyResultService> GetPropertyAsync(ICapturePropertyService captureProperty, CancellationToken cancellationToken = default(CancellationToken))
        {
            ICaptureProperty property = ConvertService.PropertyFromService(captureProperty);
            return captureCore.GetPropertyAsync(property, cancellationToken)
                .ContinueWith<IPropertyResultService>((Task<PropertyResult> res) =>
                {
                    return new PropertyResultService()
                    {
                        Message = res.Result.Message,
                        Result = res.Result.Result,
                        Property = ConvertService.PropertyToService(res.Result.Property)
                    };
                });
        }
        #endregion

        #region Data Members
        public ICapture captureCore;
        public event EventHandler<CaptureEventServiceArgs> MainCaptureEvent;
        internal bool _usingWebsocket = true;
        private ICaptureDevice captureDevice;
        #endregion
    }
    #endregion

    #region Resource
    [System.CodeDom.Compiler.GeneratedCode("Xamarin.Android.Build.Tasks", "13.1.0.5")]
    public class Resource
    {
        static Resource()
        {
            Android.Runtime.ResourceIdManager.UpdateIdValues();
        }

        public class Attribute
        {
            static Attribute()
            {
                Android.Runtime.ResourceIdManager.UpdateIdValues();
            }

            private Attribute()
            {
            }
        }
    }
    #endregion
}
