using System;

namespace ElriZo.Capture {
#if __ANDROID__
	abstract public class ICaptureDeviceInfoService {

		abstract public string Guid {
			get;
		}

		abstract public string Name {
			get;
		}

		abstract public int Type {
			get;
		}
	}
#endif
}
