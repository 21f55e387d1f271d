using System;
using System.Collections;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;

using CatChecker.Library.CatCheckerDataSet;
using CatChecker.Library.StateViewer;
using CatChecker.TestLibrary;
using Xunit;

namespace CatChecker.TestLibrary.Tests
{
    public class ProtocolTests
    {
        /// <summary>
        /// verbindet zwei TcpClients über Loopback und übergibt Sender und Empfänger
        /// </summary>
        private static void connected(Action<TcpClient, TcpClient> run)
        {
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            try
            {
                using (TcpClient sender = new TcpClient())
                {
                    sender.Connect(IPAddress.Loopback, ((IPEndPoint)listener.LocalEndpoint).Port);
                    using (TcpClient receiver = listener.AcceptTcpClient())
                    {
                        run(sender, receiver);
                    }
                }
            }
            finally
            {
                listener.Stop();
            }
        }

        [Fact]
        public void resultWithDataTableComesBackOverTcp()
        {
            KeyValueDataTable table = new KeyValueDataTable();
            table.Rows.Add("Version", "4.8.0");
            Hashtable data = new Hashtable();
            data.Add("table", table);
            TestTierServerProtocolServiceDataUnit sdu = new TestTierServerProtocolServiceDataUnit();
            sdu.protocolCommand = TestTierServerProtocol.protocolCommands.TCP_TESTPROZESS_RESULT;
            sdu.data = new TestResult(14, state.warn, "Version erlaubt", data, TestResultDataType.hashTable);

            connected((sender, receiver) =>
            {
                TestTierServerProtocolService push = new TestTierServerProtocolService(sdu, sender.GetStream());
                int size = push.getDataSizeForSDU(null);
                push.pushData(sender);

                TestTierServerProtocolService pull = new TestTierServerProtocolService(receiver.GetStream());
                TestTierServerProtocolServiceDataUnit back = pull.getData(receiver, size);

                Assert.Equal(TestTierServerProtocol.protocolCommands.TCP_TESTPROZESS_RESULT, back.protocolCommand);
                TestResult result = (TestResult)back.data;
                Assert.Equal(14, result.testID);
                Assert.Equal(state.warn, result.state);
                Assert.Equal("Version erlaubt", result.message);
                KeyValueDataTable backTable = (KeyValueDataTable)((Hashtable)result.resultData)["table"];
                Assert.Equal(new object[] { "Version", "4.8.0" }, backTable.Rows[0].ItemArray);
            });
        }

        [Fact]
        public void getDataEndsWhenThePeerClosesEarly()
        {
            connected((sender, receiver) =>
            {
                sender.GetStream().Write(new byte[10], 0, 10);
                sender.Close();

                TestTierServerProtocolService pull = new TestTierServerProtocolService(receiver.GetStream());
                Task<TestTierServerProtocolServiceDataUnit> pulling = Task.Run(() => pull.getData(receiver, 1000));

                Assert.True(((IAsyncResult)pulling).AsyncWaitHandle.WaitOne(5000));
                Assert.True(pulling.IsFaulted);
            });
        }

        [Fact]
        public void listenerTriggerRaisesResultWithItsEntry()
        {
            TestTierConfigurationEntry entry = new TestTierConfigurationEntry();
            entry.testID = 4;
            TestResultListener listener = new TestResultListener();
            listener.testConfiguration = entry;
            TestResult expected = new TestResult(state.ok, "WMI Service erreichbar");
            TestTierConfigurationEntry gotEntry = null;
            TestResult gotResult = null;
            ManualResetEventSlim raised = new ManualResetEventSlim();
            listener.testResultAvailable += delegate (TestTierConfigurationEntry conf, TestResult result)
            {
                gotEntry = conf;
                gotResult = result;
                raised.Set();
            };

            listener.trigger(expected);

            Assert.True(raised.Wait(5000));
            Assert.Same(entry, gotEntry);
            Assert.Same(expected, gotResult);
        }

        [Fact]
        public void cloneCopiesFieldsWithNewEmptyLists()
        {
            TestTierConfigurationEntry entry = new TestTierConfigurationEntry();
            entry.testID = 2;
            entry.category = "external";
            entry.testClass = "TestPing";
            entry.label = "Ping";
            entry.constraintID = 1;
            entry.active = true;
            entry.childTests = new List<TestTierConfigurationEntry> { new TestTierConfigurationEntry() };
            entry.resultListeners = new List<TestResultListener> { new TestResultListener() };

            TestTierConfigurationEntry copy = (TestTierConfigurationEntry)entry.Clone();

            Assert.Equal(new object[] { 2, "external", "TestPing", "Ping", 1, true },
                new object[] { copy.testID, copy.category, copy.testClass, copy.label, copy.constraintID, copy.active });
            Assert.Empty(copy.childTests);
            Assert.Empty(copy.resultListeners);
        }
    }
}
