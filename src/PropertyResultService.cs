/*
 * A property result whose IsSuccessful counts any Result of zero or above as success, positive
 * codes included.
 */
using System;

namespace ElriZo.Capture
{
    public class PropertyResultService : IPropertyResultService
    {
        public long Result { get; set; }
        public String Message { get; set; }
        public ICapturePropertyService Property { get; set; }

        public bool IsSuccessful()
        {
            return SktErrors.SKTSUCCESS(Result);
        }
    }
}
