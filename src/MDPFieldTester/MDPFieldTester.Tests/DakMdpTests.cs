/*
 * Exercises the DakMdp wrapper through what it leaves behind: the message of a failing call, or
 * the text the library appends to DakMDP.log. Logged brackets a set of calls between CreateLog(1)
 * and CreateLog(0) and returns only the log text written in between. Dump uses Logged to capture
 * DumpBuffer's per-driver byte lines, and AssertFails matches the numbered error prefix of a
 * thrown message. Each test uses port numbers that no other test uses, so ports left open by one
 * test cannot affect another.
 */
using System;
using System.IO;
using System.Net;
using System.Text;
using Xunit;

namespace MDPFieldTester.Tests
{
    public class DakMdpTests
    {
        /// <summary>
        /// Takes the log length before the calls run and returns the text from that offset on, so
        /// lines written by earlier tests are left out; the length is read after CreateLog(1),
        /// which must already have created DakMDP.log.
        /// </summary>
        private static string Logged(Action calls)
        {
            DakMdp.CreateLog(1);
            long start = new FileInfo("DakMDP.log").Length;
            calls();
            DakMdp.CreateLog(0);
            return File.ReadAllText("DakMDP.log").Substring((int)start);
        }

        /// <summary>
        /// Assert.Throws demands exactly Exception, not a subclass, and the message must begin with
        /// the code in the form "DakMDP DLL (21)".
        /// </summary>
        private static void AssertFails(int code, Action call)
        {
            Exception e = Assert.Throws<Exception>(call);
            Assert.StartsWith("DakMDP DLL (" + code + ")", e.Message);
        }

        private static string Dump(int port)
        {
            return Logged(() => DakMdp.DumpBuffer(port));
        }

        private static void OpenWithDrivers(int port, int driverCount, int columns, DakMdpBoundary boundary)
        {
            DakMdp.OpenComm(port);
            DakMdp.AddDrivers(port, 1, driverCount, columns, boundary);
        }

        [Fact]
        public void SerialPortsOpenAndClose()
        {
            DakMdp.OpenComm(101);
            // Opening a port that is already open fails with code 21, while a port closed with
            // CloseComm can be opened again.
            AssertFails(21, () => DakMdp.OpenComm(101));
            DakMdp.CloseComm(101);
            DakMdp.OpenComm(101);
            DakMdp.CloseAllComm();
            // CloseAllComm has already closed port 101, so closing it once more fails with code
            // 20.
            AssertFails(20, () => DakMdp.CloseComm(101));
        }

        [Fact]
        public void NetworkPortsTakeDestinations()
        {
            DakMdp.OpenTcpPort(102);
            Assert.Contains("dakmdpAddTCPDestination 102 127.0.0.1\n", Logged(() => DakMdp.AddTcpDestination(102, IPAddress.Loopback)));
            DakMdp.OpenUdpPort(103);
            // Port 103 was opened as UDP, so closing it as a TCP port is expected to fail with
            // code 22.
            AssertFails(22, () => DakMdp.CloseTcpPort(103));
            DakMdp.CloseUdpPort(103);
            DakMdp.CloseTcpPort(102);
        }

        [Fact]
        public void AddDriversTwiceFails()
        {
            DakMdp.AddDrivers(104, 1, 2, 8, DakMdpBoundary.Fixed);
            // The second range starts at driver 2, which the first call already added as drivers 1
            // to 2, so it fails with code 31.
            AssertFails(31, () => DakMdp.AddDrivers(104, 2, 1, 8, DakMdpBoundary.Fixed));
        }

        [Fact]
        public void DriversAreBlanked()
        {
            OpenWithDrivers(105, 2, 2, DakMdpBoundary.Fixed);
            DakMdp.RunTestPattern(105, DakMdpTestPattern.AllSegments);
            // Only driver 2 is blanked, so driver 1 keeps the FF bytes written by the pattern, as
            // the first dump expects.
            DakMdp.SetDriverOff(105, 2, 1);
            Assert.Contains("port 105 driver 1: FF FF\nport 105 driver 2: 00 00\n", Dump(105));
            DakMdp.SetAllDriversOff(105);
            Assert.Contains("port 105 driver 1: 00 00\n", Dump(105));
        }

        [Fact]
        public void SegmentsAndColumnsAreSet()
        {
            OpenWithDrivers(106, 1, 4, DakMdpBoundary.Fixed);
            DakMdp.SetSegment(106, 1, 1, 0, 1);
            DakMdp.SetSegment(106, 1, 1, 7, 1);
            DakMdp.SetColumn(106, 1, 2, 2, 1);
            DakMdp.SetColumnSegments(106, 1, 4, 0x5B);
            // Segments 0 and 7 of column 1 combine into 0x01 | 0x80 = 81, SetColumn fills columns
            // 2 and 3 with FF, and SetColumnSegments stores 5B in column 4 as given.
            Assert.Contains("port 106 driver 1: 81 FF FF 5B\n", Dump(106));
        }

        [Fact]
        public void TestPatternsFillDrivers()
        {
            OpenWithDrivers(107, 1, 4, DakMdpBoundary.Fixed);
            DakMdp.RunTestPattern(107, DakMdpTestPattern.Count);
            Assert.Contains("port 107 driver 1: 3F 06 5B 4F\n", Dump(107));
            // Pattern value 5 is rejected with code 12.
            AssertFails(12, () => DakMdp.RunTestPattern(107, (DakMdpTestPattern)5));
        }

        [Fact]
        public void DigitStringsCrossOnlyFreeBoundaries()
        {
            OpenWithDrivers(108, 2, 4, DakMdpBoundary.Free);
            DakMdp.AddDrivers(108, 3, 1, 4, DakMdpBoundary.Fixed);
            // Drivers 1 and 2 share a Free boundary, so six digits starting at column 3 of driver
            // 1 take its columns 3 to 4 and then all four columns of driver 2.
            DakMdp.SetDigitString(108, 1, 3, "123456");
            DakMdp.SetDigit(108, 3, 1, '-');
            Assert.Contains("port 108 driver 1: 00 00 06 5B\nport 108 driver 2: 4F 66 6D 7D\nport 108 driver 3: 40 00 00 00\n", Dump(108));
            // Driver 3 was added with a Fixed boundary, so three digits starting at its column 3
            // need columns 3 to 5, overrun its four columns and fail with code 32.
            AssertFails(32, () => DakMdp.SetDigitString(108, 3, 3, "123"));
        }

        [Fact]
        public void AlphaTextIsStored()
        {
            OpenWithDrivers(109, 1, 4, DakMdpBoundary.Fixed);
            DakMdp.SetAlphaString(109, 1, 1, "AB");
            DakMdp.SetAlpha(109, 1, 3, 'C');
            Assert.Contains("port 109 driver 1: 41 42 43 00\n", Dump(109));
        }

        [Fact]
        public void MatrixTextIsJustified()
        {
            OpenWithDrivers(110, 1, 8, DakMdpBoundary.Fixed);
            DakMdp.SetMatrix(110, 1, 1, DakMdpMatrixFont.Large, 'X');
            DakMdp.SetMatrixString(110, 1, 2, DakMdpMatrixFont.Small, "HI", DakMdpMatrixJustify.Right);
            // Right-justified in columns 2 to 8, the two letters take the last two columns and the
            // five before them hold 20, while column 1 keeps the X.
            Assert.Contains("port 110 driver 1: 58 20 20 20 20 20 48 49\n", Dump(110));
            DakMdp.SetMatrixString(110, 1, 1, DakMdpMatrixFont.Small, "HI", DakMdpMatrixJustify.Center);
            // Centering two letters in eight columns leaves (8 - 2) / 2 = 3 fill bytes on each
            // side.
            Assert.Contains("port 110 driver 1: 20 20 20 48 49 20 20 20\n", Dump(110));
            AssertFails(11, () => DakMdp.SetMatrixString(110, 1, 1, (DakMdpMatrixFont)7, "HI", DakMdpMatrixJustify.Left));
        }

        [Fact]
        public void HornHoldDimmingBreakAndColourAreSent()
        {
            OpenWithDrivers(111, 2, 4, DakMdpBoundary.Fixed);
            string log = Logged(() =>
            {
                DakMdp.SetHorn(111, 1, 500);
                DakMdp.SetHold(111, 1, 2, 1);
                DakMdp.SetDimScale(111, 10);
                DakMdp.SetDimming(111, 1, 2, 10);
                DakMdp.SetDimLimit(111, 2, 1, 5);
                DakMdp.SetAutodim(111, 1);
                DakMdp.SetBreakOptions(111, 0);
                DakMdp.SetColor(111, 1, 2, 3);
            });
            // Because Contains checks one joined string, the eight calls must be logged one after
            // another in exactly this order and format.
            Assert.Contains("dakmdpSetHorn 111 1 500\ndakmdpSetHold 111 1 2 1\ndakmdpSetDimScale 111 10\ndakmdpSetDimming 111 1 2 10\n"
                + "dakmdpSetDimLimit 111 2 1 5\ndakmdpSetAutodim 111 1\ndakmdpSetBreakOptions 111 0\ndakmdpSetColor 111 1 2 3\n", log);
        }

        [Fact]
        public void V15SendRtdReachesItsDriver()
        {
            OpenWithDrivers(112, 1, 4, DakMdpBoundary.Fixed);
            Assert.Contains("dakmdpV15SendRTD 112 1 1234\n", Logged(() => DakMdp.V15SendRtd(112, 1, "1234")));
        }

        [Fact]
        public void ConvertMdpToRtdTennisReturnsTheWholeBuffer()
        {
            byte[] rtd;
            DakMdp.ConvertMdpToRtdTennis(Encoding.ASCII.GetBytes("15-30\0"), out rtd, 8);
            // The six-byte input ends in NUL, and the expected result is all 8 requested bytes,
            // with the three after "15-30" filled with spaces.
            Assert.Equal("15-30   ", Encoding.ASCII.GetString(rtd));
        }

        [Fact]
        public void DumpBufferNeedsALog()
        {
            DakMdp.OpenComm(113);
            // Port 113 is open but no log is active, so DumpBuffer fails with code 40.
            AssertFails(40, () => DakMdp.DumpBuffer(113));
        }
    }
}
