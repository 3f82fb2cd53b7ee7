/*
 * Wraps the native DakMDP.dll display-driver functions as static C# methods that throw instead of
 * returning status codes. Each public method forwards its arguments to the matching private
 * extern, turning enum values into ints or, for justification, into a character. It then passes
 * the DLL's int result to ErrorCodeToException, which returns quietly on 0 and throws for any
 * other value. The DLL's messages cover unopened ports and drivers missing from a port's driver
 * list, so ports are opened and drivers registered with AddDrivers before the write calls can
 * succeed.
 */
using System;
using System.Runtime.InteropServices;

namespace MDPFieldTester
{
    /// <summary>
    /// Passed to the DLL as its integer value in the nFixBoundary argument of AddDrivers.
    /// </summary>
    public enum DakMdpBoundary
    {
        Free = 0, // a string runs on into the next driver
        Fixed = 1 // a string stays inside its driver
    }

    /// <summary>
    /// Cast to int and sent as nTestType; a value the DLL does not define comes back as code 12.
    /// </summary>
    public enum DakMdpTestPattern
    {
        AllSegments = 0,
        Count = 1
    }

    /// <summary>
    /// Cast to int and sent as nFont; the DLL reports an undefined font as code 11.
    /// </summary>
    public enum DakMdpMatrixFont
    {
        Small = 0,
        Large = 1
    }

    /// <summary>
    /// The numeric values index justifyChars, so the member order must match that array's 'L', 'C',
    /// 'R' order; a new member needs a matching array entry.
    /// </summary>
    public enum DakMdpMatrixJustify
    {
        Left = 0,
        Center = 1,
        Right = 2
    }

    /// <summary>
    /// Holds no state of its own: every port, driver list and buffer lives inside the DLL, and
    /// these methods only translate arguments and results.
    /// </summary>
    public static class DakMdp
    {
        /// <summary>
        /// Every import uses the default DllImport settings, so string and char arguments are
        /// marshaled as ANSI text and each function returns an int status code.
        /// </summary>
        [DllImport("DakMDP.dll", EntryPoint = "dakmdpAddDrivers")]
        private static extern int dakmdpAddDrivers(int nPort, int nStartDriver, int nCount, int nColumns, int nFixBoundary);

        [DllImport("DakMDP.dll", EntryPoint = "dakmdpOpenComm")]
        private static extern int dakmdpOpenComm(int nPort);

        [DllImport("DakMDP.dll", EntryPoint = "dakmdpCloseComm")]
        private static extern int dakmdpCloseComm(int nPort);

        [DllImport("DakMDP.dll", EntryPoint = "dakmdpCloseAllComm")]
        private static extern int dakmdpCloseAllComm();

        [DllImport("DakMDP.dll", EntryPoint = "dakmdpOpenTCPPort")]
        private static extern int dakmdpOpenTCPPort(int nPort);

        /// <summary>
        /// Receives the text form of an IPAddress from AddTcpDestination, not the address object.
        /// </summary>
        [DllImport("DakMDP.dll", EntryPoint = "dakmdpAddTCPDestination")]
        private static extern int dakmdpAddTCPDestination(int nPort, string szDestination);

        [DllImport("DakMDP.dll", EntryPoint = "dakmdpOpenUDPPort")]
        private static extern int dakmdpOpenUDPPort(int nPort);

        [DllImport("DakMDP.dll", EntryPoint = "dakmdpCloseTCPPort")]
        private static extern int dakmdpCloseTCPPort(int nPort);

        [DllImport("DakMDP.dll", EntryPoint = "dakmdpCloseUDPPort")]
        private static extern int dakmdpCloseUDPPort(int nPort);

        [DllImport("DakMDP.dll", EntryPoint = "dakmdpSetAllDriversOff")]
        private static extern int dakmdpSetAllDriversOff(int nPort);

        [DllImport("DakMDP.dll", EntryPoint = "dakmdpSetDriverOff")]
        private static extern int dakmdpSetDriverOff(int nPort, int nStartDriver, int nCount);

        [DllImport("DakMDP.dll", EntryPoint = "dakmdpSetSegment")]
        private static extern int dakmdpSetSegment(int nPort, int nDriver, int nColumn, int nSegment, int nOn);

        [DllImport("DakMDP.dll", EntryPoint = "dakmdpSetColumn")]
        private static extern int dakmdpSetColumn(int nPort, int nDriver, int nColumn, int nCount, int nOn);

        [DllImport("DakMDP.dll", EntryPoint = "dakmdpRunTestPattern")]
        private static extern int dakmdpRunTestPattern(int nPort, int nTestType);

        [DllImport("DakMDP.dll", EntryPoint = "dakmdpSetHorn")]
        private static extern int dakmdpSetHorn(int nPort, int nOn, int nDuration);

        [DllImport("DakMDP.dll", EntryPoint = "dakmdpSetHold")]
        private static extern int dakmdpSetHold(int nPort, int nStartDriver, int nCount, int nHold);

        [DllImport("DakMDP.dll", EntryPoint = "dakmdpSetColumnSegments")]
        private static extern int dakmdpSetColumnSegments(int nPort, int nDriver, int nColumn, byte cSegments);

        [DllImport("DakMDP.dll", EntryPoint = "dakmdpSetDimming")]
        private static extern int dakmdpSetDimming(int nPort, int nStartDriver, int nCount, int nBright);

        [DllImport("DakMDP.dll", EntryPoint = "dakmdpSetDimScale")]
        private static extern int dakmdpSetDimScale(int nPort, int nScale);

        [DllImport("DakMDP.dll", EntryPoint = "dakmdpSetDimLimit")]
        private static extern int dakmdpSetDimLimit(int nPort, int nStartDriver, int nCount, int nLimit);

        [DllImport("DakMDP.dll", EntryPoint = "dakmdpSetAutodim")]
        private static extern int dakmdpSetAutodim(int nPort, int nDim);

        [DllImport("DakMDP.dll", EntryPoint = "dakmdpSetBreakOptions")]
        private static extern int dakmdpSetBreakOptions(int nPort, int nBlank);

        [DllImport("DakMDP.dll", EntryPoint = "dakmdpSetColor")]
        private static extern int dakmdpSetColor(int nPort, int nStartDriver, int nCount, byte byColor);

        [DllImport("DakMDP.dll", EntryPoint = "dakmdpSetDigit")]
        private static extern int dakmdpSetDigit(int nPort, int nDriver, int nColumn, char cDigit);

        [DllImport("DakMDP.dll", EntryPoint = "dakmdpSetDigitString")]
        private static extern int dakmdpSetDigitString(int nPort, int nDriver, int nColumn, string szDigit);

        [DllImport("DakMDP.dll", EntryPoint = "dakmdpSetAlpha")]
        private static extern int dakmdpSetAlpha(int nPort, int nDriver, int nColumn, char cAlpha);

        [DllImport("DakMDP.dll", EntryPoint = "dakmdpSetAlphaString")]
        private static extern int dakmdpSetAlphaString(int nPort, int nDriver, int nColumn, string szAlpha);

        [DllImport("DakMDP.dll", EntryPoint = "dakmdpSetMatrix")]
        private static extern int dakmdpSetMatrix(int nPort, int nDriver, int nColumn, int nFont, char cData);

        [DllImport("DakMDP.dll", EntryPoint = "dakmdpSetMatrixString")]
        private static extern int dakmdpSetMatrixString(int nPort, int nDriver, int nColumn, int nFont, string szData, char cJustification);

        [DllImport("DakMDP.dll", EntryPoint = "dakmdpV15SendRTD")]
        private static extern int dakmdpV15SendRTD(int nPort, int nDriver, string szData);

        /// <summary>
        /// The size is passed separately because a marshaled array carries no length; [Out] makes
        /// the bytes written by the DLL visible in the managed rtd array.
        /// </summary>
        [DllImport("DakMDP.dll", EntryPoint = "dakmdpConvertMdpToRtdTennis")]
        private static extern int dakmdpConvertMdpToRtdTennis(byte[] szMdpBuffer, [Out] byte[] szRtdBuffer, int nRtdBuffSize);

        [DllImport("DakMDP.dll", EntryPoint = "dakmdpCreateLog")]
        private static extern int dakmdpCreateLog(int nDoLogging);

        [DllImport("DakMDP.dll", EntryPoint = "dakmdpDumpBuffer")]
        private static extern int dakmdpDumpBuffer(int nPort);

        /// <summary>
        /// Turns a DLL status code into an exception. Zero means success and returns normally; each
        /// known code gets its own message, and every other value, negative ones included, falls to
        /// the default. For example, 23 throws "DakMDP DLL (23): Transmission error." All failures
        /// are plain System.Exception, so callers can tell them apart only by the code in the
        /// message.
        /// </summary>
        private static void ErrorCodeToException(int ret)
        {
            // The numeric code is kept in the message so unknown codes from the default branch can
            // still be identified.
            string errorPrefix = string.Format("DakMDP DLL ({0}): ", ret);

            switch (ret)
            {
                case 0:
                    break;
                case 10:
                    throw new Exception(errorPrefix + "One or more parameters is invalid.");
                case 11:
                    throw new Exception(errorPrefix + "Specified font is not defined.");
                case 12:
                    throw new Exception(errorPrefix + "Specified test pattern is not defined.");
                case 20:
                    throw new Exception(errorPrefix + "Specified port is not open.");
                case 21:
                    throw new Exception(errorPrefix + "Specified port could not be opened.");
                case 22:
                    throw new Exception(errorPrefix + "Specified port could not be closed.");
                case 23:
                    throw new Exception(errorPrefix + "Transmission error.");
                case 30:
                    throw new Exception(errorPrefix + "Specified driver is not in the driver list for the specified port.");
                case 31:
                    throw new Exception(errorPrefix + "Specified driver is already in the driver list for the specified port.");
                case 32:
                    throw new Exception(errorPrefix + "Specified column number is outside the range of the specified driver.");
                case 40:
                    throw new Exception(errorPrefix + "Error creating or adding to the log file.");
                default:
                    throw new Exception(errorPrefix + "The DLL provided an unexpected return code.");
            }
        }

        /// <summary>
        /// Registers driverCount consecutive drivers starting at firstDriver on a port, each with
        /// the given column count; registering a driver already in the port's list yields code 31
        /// and throws.
        /// </summary>
        public static void AddDrivers(int port, int firstDriver, int driverCount, int columns, DakMdpBoundary boundary)
        {
            int ret = dakmdpAddDrivers(port, firstDriver, driverCount, columns, (int)boundary);
            ErrorCodeToException(ret);
        }

        /// <summary>
        /// Opening a port that cannot be opened yields code 21; closing one that cannot be closed
        /// yields code 22.
        /// </summary>
        public static void OpenComm(int port)
        {
            int ret = dakmdpOpenComm(port);
            ErrorCodeToException(ret);
        }

        public static void CloseComm(int port)
        {
            int ret = dakmdpCloseComm(port);
            ErrorCodeToException(ret);
        }

        /// <summary>
        /// Takes no port, so it acts on every open communication port the DLL tracks.
        /// </summary>
        public static void CloseAllComm()
        {
            int ret = dakmdpCloseAllComm();
            ErrorCodeToException(ret);
        }

        public static void OpenTcpPort(int port)
        {
            int ret = dakmdpOpenTCPPort(port);
            ErrorCodeToException(ret);
        }

        /// <summary>
        /// The address is converted with IPAddress.ToString before marshaling; a null ip throws
        /// NullReferenceException before the DLL is called.
        /// </summary>
        public static void AddTcpDestination(int port, System.Net.IPAddress ip)
        {
            int ret = dakmdpAddTCPDestination(port, ip.ToString());
            ErrorCodeToException(ret);
        }

        public static void OpenUdpPort(int port)
        {
            int ret = dakmdpOpenUDPPort(port);
            ErrorCodeToException(ret);
        }

        public static void CloseTcpPort(int port)
        {
            int ret = dakmdpCloseTCPPort(port);
            ErrorCodeToException(ret);
        }

        public static void CloseUdpPort(int port)
        {
            int ret = dakmdpCloseUDPPort(port);
            ErrorCodeToException(ret);
        }

        /// <summary>
        /// Blanks every driver on the port, whereas SetDriverOff limits this to a run of
        /// driverCount drivers starting at firstDriver.
        /// </summary>
        public static void SetAllDriversOff(int port)
        {
            int ret = dakmdpSetAllDriversOff(port);
            ErrorCodeToException(ret);
        }

        public static void SetDriverOff(int port, int firstDriver, int driverCount)
        {
            int ret = dakmdpSetDriverOff(port, firstDriver, driverCount);
            ErrorCodeToException(ret);
        }

        /// <summary>
        /// The on flag is an int passed through unchanged; column numbers outside the driver's
        /// range come back as code 32.
        /// </summary>
        public static void SetSegment(int port, int driver, int column, int segment, int on)
        {
            int ret = dakmdpSetSegment(port, driver, column, segment, on);
            ErrorCodeToException(ret);
        }

        /// <summary>
        /// Acts on count columns starting at column on one driver, applying the same on value to
        /// each.
        /// </summary>
        public static void SetColumn(int port, int driver, int column, int count, int on)
        {
            int ret = dakmdpSetColumn(port, driver, column, count, on);
            ErrorCodeToException(ret);
        }

        /// <summary>
        /// The enum is cast to int; an undefined value such as (DakMdpTestPattern)5 is still sent
        /// and the DLL answers with code 12.
        /// </summary>
        public static void RunTestPattern(int port, DakMdpTestPattern pattern)
        {
            int ret = dakmdpRunTestPattern(port, (int)pattern);
            ErrorCodeToException(ret);
        }

        public static void SetHorn(int port, int on, int duration)
        {
            int ret = dakmdpSetHorn(port, on, duration);
            ErrorCodeToException(ret);
        }

        /// <summary>
        /// Like the dimming and colour calls, this targets a run of driverCount drivers beginning
        /// at firstDriver.
        /// </summary>
        public static void SetHold(int port, int firstDriver, int driverCount, int hold)
        {
            int ret = dakmdpSetHold(port, firstDriver, driverCount, hold);
            ErrorCodeToException(ret);
        }

        /// <summary>
        /// segments is a single byte passed unchanged to the DLL, which sets the whole column from
        /// it in one call.
        /// </summary>
        public static void SetColumnSegments(int port, int driver, int column, byte segments)
        {
            int ret = dakmdpSetColumnSegments(port, driver, column, segments);
            ErrorCodeToException(ret);
        }

        public static void SetDimming(int port, int firstDriver, int driverCount, int bright)
        {
            int ret = dakmdpSetDimming(port, firstDriver, driverCount, bright);
            ErrorCodeToException(ret);
        }

        public static void SetDimScale(int port, int scale)
        {
            int ret = dakmdpSetDimScale(port, scale);
            ErrorCodeToException(ret);
        }

        public static void SetDimLimit(int port, int firstDriver, int driverCount, int limit)
        {
            int ret = dakmdpSetDimLimit(port, firstDriver, driverCount, limit);
            ErrorCodeToException(ret);
        }

        public static void SetAutodim(int port, int dim)
        {
            int ret = dakmdpSetAutodim(port, dim);
            ErrorCodeToException(ret);
        }

        public static void SetBreakOptions(int port, int blank)
        {
            int ret = dakmdpSetBreakOptions(port, blank);
            ErrorCodeToException(ret);
        }

        public static void SetColor(int port, int startDriver, int driverCount, byte color)
        {
            int ret = dakmdpSetColor(port, startDriver, driverCount, color);
            ErrorCodeToException(ret);
        }

        /// <summary>
        /// The char is marshaled as a single ANSI byte, so characters outside the ANSI code page
        /// cannot be sent unchanged.
        /// </summary>
        public static void SetDigit(int port, int driver, int column, char digit)
        {
            int ret = dakmdpSetDigit(port, driver, column, digit);
            ErrorCodeToException(ret);
        }

        /// <summary>
        /// Writes text starting at firstColumn of firstDriver; whether characters beyond that
        /// driver's columns go into following drivers depends on the boundary given to AddDrivers.
        /// </summary>
        public static void SetDigitString(int port, int firstDriver, int firstColumn, string text)
        {
            int ret = dakmdpSetDigitString(port, firstDriver, firstColumn, text);
            ErrorCodeToException(ret);
        }

        public static void SetAlpha(int port, int driver, int column, char alpha)
        {
            int ret = dakmdpSetAlpha(port, driver, column, alpha);
            ErrorCodeToException(ret);
        }

        public static void SetAlphaString(int port, int firstDriver, int firstColumn, string text)
        {
            int ret = dakmdpSetAlphaString(port, firstDriver, firstColumn, text);
            ErrorCodeToException(ret);
        }

        public static void SetMatrix(int port, int driver, int column, DakMdpMatrixFont font, char data)
        {
            int ret = dakmdpSetMatrix(port, driver, column, (int)font, data);
            ErrorCodeToException(ret);
        }

        /// <summary>
        /// Maps DakMdpMatrixJustify to the character the DLL expects: Left 0 gives 'L', Center 1
        /// gives 'C', Right 2 gives 'R'.
        /// </summary>
        private static char[] justifyChars = new char[]
        {
            'L',
            'C',
            'R'
        };

        public static void SetMatrixString(int port, int driver, int column, DakMdpMatrixFont font, string text, DakMdpMatrixJustify justify)
        {
            // A justify value outside 0 to 2, such as (DakMdpMatrixJustify)3, throws
            // IndexOutOfRangeException here before the DLL is called.
            int ret = dakmdpSetMatrixString(port, driver, column, (int)font, text, justifyChars[(int)justify]);
            ErrorCodeToException(ret);
        }

        public static void V15SendRtd(int port, int driver, string data)
        {
            int ret = dakmdpV15SendRTD(port, driver, data);
            ErrorCodeToException(ret);
        }

        /// <summary>
        /// The out array is allocated here rather than by the caller, sized from rtdBufferSize.
        /// </summary>
        public static void ConvertMdpToRtdTennis(byte[] mdpBuffer, out byte[] rtdBuffer, int rtdBufferSize)
        {
            // Math.Max keeps a negative size from throwing OverflowException: a size of -5
            // allocates an empty array, while the original -5 is still passed to the DLL.
            rtdBuffer = new byte[Math.Max(rtdBufferSize, 0)];
            int ret = dakmdpConvertMdpToRtdTennis(mdpBuffer, rtdBuffer, rtdBufferSize);
            ErrorCodeToException(ret);
        }

        /// <summary>
        /// doLogging is passed to the DLL unchanged; a failure to create or append to the log file
        /// comes back as code 40.
        /// </summary>
        public static void CreateLog(int doLogging)
        {
            int ret = dakmdpCreateLog(doLogging);
            ErrorCodeToException(ret);
        }

        /// <summary>
        /// Like the other port calls, this yields code 20 if the port is not open.
        /// </summary>
        public static void DumpBuffer(int port)
        {
            int ret = dakmdpDumpBuffer(port);
            ErrorCodeToException(ret);
        }
    }
}
