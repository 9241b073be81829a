using System;
using System.Text;

namespace ElriZo.Capture
{
#if __ANDROID__
    abstract public class ICaptureDecodedDataService
    {
        abstract public int DataSourceID
        {
            get;
        }

        abstract public String DataSourceName
        {
            get;
        }

        abstract public byte[] Data
        {
            get;
        }

        public String DataToUTF8String
        {
            get
            {
                return (new UTF8Encoding()).GetString(Data, 0, Data.Length);
            }
        }
    }
#endif
}
