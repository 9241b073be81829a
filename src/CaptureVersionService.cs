/*
 * Stores a version record of four integer parts plus a month, day, year, hour and minute
 * timestamp. SetVersion writes all the values together, and read-only getters with dw and w
 * prefixes then expose them. Those getter names match the native version properties that
 * ConvertService reads.
 */
namespace ElriZo.Capture
{
    public class CaptureVersionService: ICaptureVersionService
    {
        private int Major;
        private int Middle;
        private int Minor;
        private int Build;
        private short Month;
        private short Day;
        private short Year;
        private short Hour;
        private short Minute;

        /// <summary>
        /// Overwrites all nine fields at once, and until it is called every getter returns zero.
        /// The parameters share the field names, so this. is required to assign the fields rather
        /// than the parameters.
        /// </summary>
        public void SetVersion(int Major, int Middle, int Minor, int Build, short Month, short Day, short Year, short Hour, short Minute)
        {
            this.Major = Major;
            this.Middle = Middle;
            this.Minor = Minor;
            this.Build = Build;
            this.Month = Month;
            this.Day = Day;
            this.Year = Year;
            this.Hour = Hour;
            this.Minute = Minute;
        }

        /// <summary>
        /// Returns the value last passed to SetVersion.
        /// </summary>
        public int dwMajor
        {
            get
            {
                return Major;
            }
        }

        public int dwMiddle
        {
            get
            {
                return Middle;
            }
        }

        public int dwMinor
        {
            get
            {
                return Minor;
            }
        }

        public int dwBuild
        {
            get
            {
                return Build;
            }
        }

        public short wMonth
        {
            get
            {
                return Month;
            }
        }

        public short wDay
        {
            get
            {
                return Day;
            }
        }

        public short wYear
        {
            get
            {
                return Year;
            }
        }

        public short wHour
        {
            get
            {
                return Hour;
            }
        }

        public short wMinute
        {
            get
            {
                return Minute;
            }
        }
    }
}
