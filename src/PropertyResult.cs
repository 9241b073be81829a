using System;

namespace ElriZo.Capture
{
    /// <summary>
    /// The outcome of a property get or set: the result code, its message and the property.
    /// </summary>
    public class PropertyResult
    {
        public long Result;
        public String Message;
        public ICaptureProperty Property;
    }
}
