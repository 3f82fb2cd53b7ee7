using System;
using System.IO;
using Xunit;

// The stand-in DakMDP.dll keeps one state per process: no two tests run at once, each has its own ports.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace MDPFieldTester.Tests
{
    public class ProgramTests
    {
        [Fact]
        public void MainRunsTypedCommands()
        {
            StringWriter output = new StringWriter();
            // The second OpenComm fails, a bare AddDrivers defaults to Digit, "TNMC" sets the
            // type, and SetHorn with one word gets the usage line.
            Console.SetIn(new StringReader("OpenComm 120\nOpenComm 120\nAddDrivers 120 1 1 4 Free\nAddDrivers 120 2 1 4 Fixed TNMC\nDrivers\n"
                + "ConvertMdpToRtdTennis 12 4\nFlash 120\nSetHorn 120 1\n"));
            Console.SetOut(output);

            Program.Main(new string[0]);

            // The error line is the DLL exception's own message, not the reflection wrapper's.
            Assert.Equal("OK\nDakMDP DLL (21): Specified port could not be opened.\nOK\nOK\nPort 120 driver 1: Digit\nPort 120 driver 2: TNMC\n"
                + "12  \nUnknown command: Flash\nUsage: SetHorn port on duration\n", output.ToString());
        }
    }
}
