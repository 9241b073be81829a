/*
 * Mutable service-side copy of a capture property. It is filled by
 * ConvertService.PropertyToService and read back by PropertyFromService.
 */
using System;

namespace ElriZo.Capture
{
    public class CapturePropertyService : ICapturePropertyService
    {
        public override int ID { get; set; }

        public override byte Type { get; set; }

        public override byte Byte { get; set; }

        public override int Ulong { get; set; }

        public override string String { get; set; }

        public override byte[] Array { get; set; }

        public override ICaptureDataSourceService DataSource { get; set; }

        /// <summary>
        /// Public field behind the read-only Version property. ConvertService sets it directly in
        /// an object initializer because Version has no setter.
        /// </summary>
        public ICaptureVersionService version;

        public override ICaptureVersionService Version
        {
            get
            {
                return version;
            }
        }

        public override object Context { get; set; }
    }
}
