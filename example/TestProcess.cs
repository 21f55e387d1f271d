using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Xml;

using CatChecker.Library;
using CatChecker.Library.Log;
using CatChecker.TestLibrary;

namespace CatChecker.Example
{
    /// <summary>
    /// Der Teil des CAT_Checker-Testprozesses, der die Tests der Bibliothek über ihren Klassennamen anlegt und ausführt
    /// </summary>
    public static class TestProcess
    {
        /// <summary>
        /// liest die Testkonfiguration: &lt;test id="" category="" class="" constraint="" active=""/&gt;
        /// </summary>
        public static List<TestTierConfigurationEntry> readConfiguration(string path)
        {
            List<TestTierConfigurationEntry> entries = new List<TestTierConfigurationEntry>();
            XmlDocument document = new XmlDocument();
            document.Load(path);
            foreach (XmlElement test in document.DocumentElement.GetElementsByTagName("test"))
            {
                TestTierConfigurationEntry entry = new TestTierConfigurationEntry();
                entry.testID = int.Parse(test.GetAttribute("id"));
                entry.category = test.GetAttribute("category");
                entry.testClass = test.GetAttribute("class");
                entry.label = test.GetAttribute("class");
                entry.constraintID = test.HasAttribute("constraint") ? int.Parse(test.GetAttribute("constraint")) : 0;
                entry.active = test.GetAttribute("active") != "false";
                entry.childTests = new List<TestTierConfigurationEntry>();
                entry.resultListeners = new List<TestResultListener>();
                entries.Add(entry);
            }
            return entries;
        }

        public static TestSetup createSetup(string hostName, string user, string domain, string pass)
        {
            TestSetup setup = new TestSetup();
            setup.hostName = hostName;
            setup.loginItem = new LoginItem(user, domain, pass);
            setup.connectRemote = !string.IsNullOrEmpty(user);
            return setup;
        }

        /// <summary>
        /// legt den Test CatChecker.TestLibrary.&lt;category&gt;.&lt;class&gt; an und führt ihn aus;
        /// results hält die Ergebnisse der früheren Tests, aus denen das Ergebnis seines Vorbedingungstests kommt
        /// </summary>
        public static TestResult runTest(TestTierConfigurationEntry entry, TestSetup setup, Dictionary<int, TestResult> results)
        {
            string typeName = "CatChecker.TestLibrary." + entry.category + "." + entry.testClass;
            Type type = typeof(ITest).Assembly.GetType(typeName);
            if (type == null)
            {
                throw new TypeLoadException("Testklasse " + typeName + " nicht gefunden");
            }
            ITest test = (ITest)Activator.CreateInstance(type);
            test.testSetup = setup;
            test.testConfiguration = entry;
            test.logger = LoggerFactory.getInstance(type);
            if (entry.constraintID > 0 && results.ContainsKey(entry.constraintID))
            {
                test.constraintTestResult = results[entry.constraintID];
            }
            test.testDone += delegate (object sender, TestResult testResult)
            {
                results[entry.testID] = testResult;
            };
            test.run();
            return results[entry.testID];
        }

        public static void print(TestTierConfigurationEntry entry, TestResult result)
        {
            Console.WriteLine("#" + entry.testID + " " + entry.category + "." + entry.testClass + ": " + result.state + " - " + result.message);
            printData(result.resultData, "  ");
        }

        private static void printData(object data, string indent)
        {
            if (data is Hashtable)
            {
                foreach (DictionaryEntry item in (Hashtable)data)
                {
                    if (item.Value is DataTable)
                    {
                        Console.WriteLine(indent + item.Key + ":");
                        printData(item.Value, indent + "  ");
                    }
                    else if (item.Value is IList)
                    {
                        Console.WriteLine(indent + item.Key + " = " + string.Join(", ", ((IList)item.Value).Cast<object>()));
                    }
                    else
                    {
                        Console.WriteLine(indent + item.Key + " = " + item.Value);
                    }
                }
            }
            else if (data is DataTable)
            {
                foreach (DataRow row in ((DataTable)data).Rows)
                {
                    Console.WriteLine(indent + string.Join(" | ", row.ItemArray));
                }
            }
            else if (data != null)
            {
                Console.WriteLine(indent + data);
            }
        }
    }
}
