/*
 * Holds a device's guid, name and type for the service side. It is filled either by Initialize
 * after the empty constructor, or by copying another instance.
 */
using System;

namespace ElriZo.Capture {
	public class CaptureDeviceInfoService : ICaptureDeviceInfoService {
		private string guid;
		private string name;
		private int type;

        /// <summary>
        /// Fields stay null and zero until Initialize is called.
        /// </summary>
        public CaptureDeviceInfoService() { }

        public CaptureDeviceInfoService(CaptureDeviceInfoService info)
        {
            this.guid = info.guid;
            this.name = info.name;
            this.type = info.type;
        }

        public void Initialize(string guid, string name, int type)
        {
            this.guid = guid;
            this.name = name;
            this.type = type;
        }

		public override string Guid {  
			get {
				return guid;
			}
		}

		public override string Name {
			get {
				return name;
			}
		}

		public override int Type {
			get {
				return type;
			}
		}
	}
}
