/*
 * Defines the abstract shape of a symbology record: four read-write Int32 values and a read-only
 * name. It also holds nested classes of Byte constants named for symbology identifiers, flag bits
 * and status values. The constants are Byte and the properties are Int32, so the constants widen
 * implicitly when assigned to or compared with the properties and need no cast.
 */
using System;

namespace ElriZo.Capture
{
    public abstract class ICaptureSymbology
    {
        public abstract Int32 ID { get; set; }
        public abstract Int32 Flags { get; set; }
        public abstract Int32 Status { get; set; }
        public abstract Int32 Param { get; set; }

        public abstract string Name { get; }

        /// <summary>
        /// The identifiers run one after another from kNotSpecified at 0x00 up to 0x2F.
        /// kLastSymbologyID, 0x30, is one past the highest of them and equals the count of the 48
        /// identifiers listed before it.
        /// </summary>
        public class Id
        {
            public const Byte kNotSpecified = 0x00;
            public const Byte kAustraliaPost = 0x01;
            public const Byte kAztec = 0x02;
            public const Byte kBooklandEan = 0x03;
            public const Byte kBritishPost = 0x04;
            public const Byte kCanadaPost = 0x05;
            public const Byte kChinese2of5 = 0x06;
            public const Byte kCodabar = 0x07;
            public const Byte kCodablockA = 0x08;
            public const Byte kCodablockF = 0x09;
            public const Byte kCode11 = 0x0A;
            public const Byte kCode39 = 0x0B;
            public const Byte kCode39Extended = 0x0C;
            public const Byte kCode39Trioptic = 0x0D;
            public const Byte kCode93 = 0x0E;
            public const Byte kCode128 = 0x0F;
            public const Byte kDataMatrix = 0x10;
            public const Byte kDutchPost = 0x11;
            public const Byte kEan8 = 0x12;
            public const Byte kEan13 = 0x13;
            public const Byte kEan128 = 0x14;
            public const Byte kEan128Irregular = 0x15;
            public const Byte kEanUccCompositeAB = 0x16;
            public const Byte kEanUccCompositeC = 0x17;
            public const Byte kGs1Databar = 0x18;
            public const Byte kGs1DatabarLimited = 0x19;
            public const Byte kGs1DatabarExpanded = 0x1A;
            public const Byte kInterleaved2of5 = 0x1B;
            public const Byte kIsbt128 = 0x1C;
            public const Byte kJapanPost = 0x1D;
            public const Byte kMatrix2of5 = 0x1E;
            public const Byte kMaxicode = 0x1F;
            public const Byte kMsi = 0x20;
            public const Byte kPdf417 = 0x21;
            public const Byte kPdf417Micro = 0x22;
            public const Byte kPlanet = 0x23;
            public const Byte kPlessey = 0x24;
            public const Byte kPostnet = 0x25;
            public const Byte kQRCode = 0x26;
            public const Byte kStandard2of5 = 0x27;
            public const Byte kTelepen = 0x28;
            public const Byte kTlc39 = 0x29;
            public const Byte kUpcA = 0x2A;
            public const Byte kUpcE0 = 0x2B;
            public const Byte kUpcE1 = 0x2C;
            public const Byte kUspsIntelligentMail = 0x2D;
            public const Byte kDirectPartMarking = 0x2E;
            public const Byte kHanXin = 0x2F;
            public const Byte kLastSymbologyID = 0x30;
        };


        /// <summary>
        /// Each constant is a separate bit, so they can be combined with OR. For example, kStatus |
        /// kParam gives 0x03, and a single bit is tested with a mask such as (Flags &amp; kStatus)
        /// != 0.
        /// </summary>
        public class FlagsMask
        {
            public const Byte kStatus               = 0x01;
            public const Byte kParam                = 0x02;
        };

        /// <summary>
        /// Unlike FlagsMask, these are plain values rather than bits, so they are compared with
        /// equality, not masked. kNotSupported, 2, is distinct from both kDisable, 0, and kEnable,
        /// 1.
        /// </summary>
        public class StatusValues
        {
            public const Byte kDisable              = 0x00;
            public const Byte kEnable               = 0x01;
            public const Byte kNotSupported         = 0x02;
        };
    };
}
