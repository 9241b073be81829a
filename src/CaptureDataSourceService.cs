/*
 * Holds a service-side copy of a capture data source. ID, Flags, Param and Status can be set
 * freely, while Name is fixed at construction.
 */
using System;

namespace ElriZo.Capture
{
    public class CaptureDataSourceService : ICaptureDataSourceService
    {
        private readonly string name;

        /// <summary>
        /// Leaves name null, so Name returns null.
        /// </summary>
        public CaptureDataSourceService()
        {

        }

        public CaptureDataSourceService(string name)
        {
            this.name = name;
        }

        public override int ID	{ get; set; }
        public override int Flags { get; set; }
        public override int Param { get; set; }
        public override string Name { 
            get 
            {
                return name;
            } 
        }
        public override int Status { get; set; }
    }
}
