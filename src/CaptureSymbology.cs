/*
 * Keeps one symbology's settings in public fields and exposes them through the abstract properties
 * of ICaptureSymbology. Each getter and setter reads or writes its field directly, with no checks.
 * Name has no setter, so it can change only by writing _Name.
 */
using System;

namespace ElriZo.Capture
{
    class CaptureSymbology : ICaptureSymbology
    {
        public Int32 _ID;
        public Int32 _Flags;
        public Int32 _Status;
        public Int32 _Param;
        public string _Name;

        /// <summary>
        /// Name starts as an empty string rather than null, while ID, Flags, Status and Param start
        /// at zero.
        /// </summary>
        public CaptureSymbology()
        {
            _Name = String.Empty;
        }

        override public Int32 ID
        {
            get
            {
                return _ID;
            }
            set
            {
                _ID = value;
            }
        }

        override public Int32 Flags
        {
            get
            {
                return _Flags;
            }
            set
            {
                _Flags = value;
            }
        }

        override public Int32 Status
        {
            get
            {
                return _Status;
            }
            set
            {
                _Status = value;
            }
        }

        override public Int32 Param
        {
            get
            {
                return _Param;
            }
            set
            {
                _Param = value;
            }
        }
        public override string Name
        {
            get
            {
                return _Name;
            }
        }
    }
}
