/*
 * This is the concrete property passed to get and set requests. The settable members read and
 * write the public fields directly. DataSource and Version have only getters and return whatever
 * objects are in _DataSource and _Version, which SktClassFactory.createCaptureProperty fills with
 * fresh instances. A CaptureProperty built with a plain new has both of them null.
 */
using System;

namespace ElriZo.Capture
{
    /// <summary>
    /// Plain data holder. Each property reads and writes the matching public field, which the
    /// core fills from a request result.
    /// </summary>
    public class CaptureProperty : ICaptureProperty
    {
        public int _ID;
        public byte _Type;
        public byte _Byte;
        public int _Ulong;
        public String _String;
        public byte[] _Array;
        public CaptureDataSource _DataSource;
        public CaptureVersion _Version;
        public object _Context;

        public override int ID
        {
            get => _ID;
            set => _ID = value;
        }

        public override byte Type
        {
            get => _Type;
            set => _Type = value;
        }

        public override byte Byte
        {
            get => _Byte;
            set => _Byte = value;
        }

        public override int Ulong
        {
            get => _Ulong;
            set => _Ulong = value;
        }

        public override String String
        {
            get => _String;
            set => _String = value;
        }

        public override byte[] Array
        {
            get => _Array;
            set => _Array = value;
        }

        /// <summary>
        /// The fields are typed as the concrete classes while these getters return the abstract
        /// types, so code holding the concrete object can write into them without a cast.
        /// </summary>
        public override ICaptureDataSource DataSource => _DataSource;

        public override ICaptureVersion Version => _Version;

        public override object Context
        {
            get => _Context;
            set => _Context = value;
        }
    }
}
