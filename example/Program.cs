using System;
using System.Collections.Generic;

using CatChecker.TestLibrary;

namespace CatChecker.Example
{
    public class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length != 2 && args.Length != 5)
            {
                Console.Error.WriteLine("Aufruf: dotnet run --project example -- <Testkonfiguration> <Host> [<Benutzer> <Domäne> <Passwort>]");
                return 2;
            }
            TestSetup setup = args.Length == 5
                ? TestProcess.createSetup(args[1], args[2], args[3], args[4])
                : TestProcess.createSetup(args[1], "", "", "");
            Dictionary<int, TestResult> results = new Dictionary<int, TestResult>();
            foreach (TestTierConfigurationEntry entry in TestProcess.readConfiguration(args[0]))
            {
                if (entry.active)
                {
                    TestProcess.print(entry, TestProcess.runTest(entry, setup, results));
                }
            }
            return 0;
        }
    }
}
