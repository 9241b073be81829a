/*
 * Carries a decoded capture's source ID, name and bytes in public fields, exposed through
 * read-only overridden properties.
 */
using Newtonsoft.Json;

namespace ElriZo.Capture
{
	public class SktDecodedData : ICaptureDecodedData
	{
		public int    _DataSourceID;
		public string _DataSourceName;
		public byte[] _Data;

		public override int DataSourceID { get { return  _DataSourceID; } }
		public override string DataSourceName   { get { return  _DataSourceName; } }
		/// <summary>
		/// Returns the stored array itself, not a copy.
		/// </summary>
		public override byte[] Data { get { return  _Data; }  }
	}
}
