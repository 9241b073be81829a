/*
 * Holds a result code, message, JSON object and capture property, and repackages three of them as
 * a PropertyResult.
 */
using System;

namespace ElriZo.Capture
{
    public class RequestResult
    {
        public long Result;
        public String Message = "";
        public Newtonsoft.Json.Linq.JObject JsonResult;
        public ICaptureProperty captureProperty;

        public PropertyResult GetPropertyResult()
        {
            // JsonResult is not copied into the PropertyResult.
            return new PropertyResult() { Result = Result, Message = Message, Property = captureProperty };
        }
    }
}
