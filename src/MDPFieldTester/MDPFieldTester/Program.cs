/*
 * Reads commands from standard input one line at a time and runs each one as a call to the public
 * static DakMdp method of the same name. Reflection converts the remaining words into that
 * method's parameters. A "Drivers" line instead lists each driver recorded from successful
 * AddDrivers calls, whose type comes from an optional extra word. Errors from a call or from
 * converting its words are printed as their message, and reading goes on with the next line.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Reflection;
using System.Text;

namespace MDPFieldTester
{
    public static class Program
    {
        /// <summary>
        /// Entries are added only after AddDrivers returns without throwing, so drivers the library
        /// rejects are not listed.
        /// </summary>
        private static List<Driver> drivers = new List<Driver>();

        public static void Main(string[] args)
        {
            string line;

            while ((line = Console.ReadLine()) != null)
            {
                string[] words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);

                if (words.Length == 0)
                {
                    continue;
                }

                // Invoke wraps exceptions thrown inside the DakMdp method in
                // TargetInvocationException, so the inner message is printed, while errors from
                // ConvertWord arrive unwrapped.
                try
                {
                    RunCommand(words);
                }
                catch (TargetInvocationException e)
                {
                    Console.WriteLine(e.InnerException.Message);
                }
                catch (Exception e)
                {
                    Console.WriteLine(e.Message);
                }
            }
        }

        private static void RunCommand(string[] words)
        {
            if (words[0] == "Drivers")
            {
                foreach (Driver d in drivers)
                {
                    Console.WriteLine("Port {0} driver {1}: {2}", d.portNumber, d.driver, d.GetTypeDescription());
                }
                return;
            }

            // The match is exact and case-sensitive, so "opencomm" is reported as unknown.
            MethodInfo method = typeof(DakMdp).GetMethod(words[0], BindingFlags.Public | BindingFlags.Static);
            if (method == null)
            {
                Console.WriteLine("Unknown command: " + words[0]);
                return;
            }

            ParameterInfo[] parameters = method.GetParameters();
            List<string> names = new List<string>();
            foreach (ParameterInfo parameter in parameters)
            {
                if (!parameter.IsOut)
                {
                    names.Add(parameter.Name);
                }
            }
            // Out parameters take no word from the line, so only the others are counted; extra
            // words are allowed.
            if (words.Length - 1 < names.Count)
            {
                Console.WriteLine("Usage: " + method.Name + " " + string.Join(" ", names));
                return;
            }

            object[] values = new object[parameters.Length];
            int word = 1;
            // Holds the index of the last out parameter, or -1 when there is none, which prints OK
            // instead.
            int output = -1;
            for (int i = 0; i < parameters.Length; i++)
            {
                if (parameters[i].IsOut)
                {
                    output = i;
                }
                else
                {
                    values[i] = ConvertWord(words[word], parameters[i].ParameterType);
                    word++;
                }
            }

            // The type is parsed before Invoke, so a bad type name fails before the library is
            // called.
            DriverType type = DriverType.Digit;
            // For "AddDrivers 120 2 1 4 Fixed TNMC", word is 6 after the loop, so "TNMC" is parsed
            // case-insensitively as the type; without it the driver stays Digit.
            if (method.Name == "AddDrivers" && words.Length > word)
            {
                type = (DriverType)Enum.Parse(typeof(DriverType), words[word], true);
            }

            method.Invoke(null, values);

            // The out bytes are printed as ASCII: "ConvertMdpToRtdTennis 12 4" prints "12"
            // followed by two spaces.
            Console.WriteLine(output < 0 ? "OK" : Encoding.ASCII.GetString((byte[])values[output]));

            if (method.Name == "AddDrivers")
            {
                // values 0 to 2 hold the port, first driver and count, so first 2 with count 1
                // records one entry, driver 2.
                for (int i = 0; i < (int)values[2]; i++)
                {
                    Driver d = new Driver();
                    d.driver = (int)values[1] + i;
                    d.portNumber = (int)values[0];
                    d.type = type;
                    drivers.Add(d);
                }
            }
        }

        private static object ConvertWord(string word, Type type)
        {
            if (type.IsEnum)
            {
                return Enum.Parse(type, word, true);
            }
            if (type == typeof(IPAddress))
            {
                return IPAddress.Parse(word);
            }
            if (type == typeof(byte[]))
            {
                // Byte arrays get a trailing NUL, matching the NUL-terminated input the tests
                // pass.
                return Encoding.ASCII.GetBytes(word + "\0");
            }
            // ChangeType throws FormatException on words such as "abc" for an int, and Main prints
            // its message.
            return Convert.ChangeType(word, type);
        }
    }
}
