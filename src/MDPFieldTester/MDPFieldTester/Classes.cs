/*
 * Declares the in-memory record for one display driver: its number, port and kind, two 16-entry
 * buffers, and a separate string buffer with its own size.
 */
namespace MDPFieldTester
{
    enum DriverType
    {
        Digit,
        TNMC
    }

    class Driver
    {
        public int driver;
        public int portNumber;
        public DriverType type;

        public char[] buffer = new char[16];
        public bool[] hSegment = new bool[16];

        public string TNMCBuffer;
        public int TNMCSize;

        public Driver()
        {
        }

        /// <summary>
        /// Any type other than Digit, not only TNMC, is reported as "TNMC".
        /// </summary>
        public string GetTypeDescription()
        {
            if (type == DriverType.Digit)
            {
                return "Digit";
            }
            else
                return "TNMC";
        }
    }
}
