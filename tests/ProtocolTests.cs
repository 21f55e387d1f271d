using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Runtime.Serialization.Formatters.Binary;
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
        public void getDataWithoutSizeWaitsForTheRestOfTheMessage()
        {
            TestTierServerProtocolServiceDataUnit sdu = new TestTierServerProtocolServiceDataUnit();
            sdu.protocolCommand = TestTierServerProtocol.protocolCommands.TCP_TESTPROZESS_RESULT;
            sdu.data = new TestResult(state.ok, "Registry Verbindung <ok>");
            byte[] bytes;
            using (MemoryStream memoryStream = new MemoryStream())
            {
                new BinaryFormatter().Serialize(memoryStream, sdu);
                bytes = memoryStream.ToArray();
            }

            connected((sender, receiver) =>
            {
                sender.NoDelay = true;
                sender.GetStream().Write(bytes, 0, bytes.Length / 2);
                Thread rest = new Thread(() =>
                {
                    Thread.Sleep(20);
                    sender.GetStream().Write(bytes, bytes.Length / 2, bytes.Length - bytes.Length / 2);
                });
                rest.Start();

                TestTierServerProtocolServiceDataUnit back = new TestTierServerProtocolService(receiver.GetStream()).getData(receiver);
                rest.Join();

                Assert.Equal("Registry Verbindung <ok>", ((TestResult)back.data).message);
            });
        }

        [Fact]
        public void byeWithoutDataPrintsAndFailsToPushOnAClosedStream()
        {
            TestTierServerProtocolServiceDataUnit bye = new TestTierServerProtocolServiceDataUnit();
            bye.protocolCommand = TestTierServerProtocol.protocolCommands.TCP_TESTPROZESS_BYE;
            Assert.Equal("TCPCommand: TCP_TESTPROZESS_BYE; Data: ", bye.ToString());

            connected((sender, receiver) =>
            {
                NetworkStream stream = sender.GetStream();
                stream.Close();
                Assert.ThrowsAny<Exception>(() => new TestTierServerProtocolService(bye, stream).pushData(sender));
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
        public void listenerTriggerRaisesEachResultWithItsEntry()
        {
            TestTierConfigurationEntry entry = new TestTierConfigurationEntry();
            entry.testID = 4;
            TestResultListener listener = new TestResultListener();
            listener.testConfiguration = entry;
            List<TestResult> triggered = new List<TestResult>();
            List<TestResult> got = new List<TestResult>();
            CountdownEvent raised = new CountdownEvent(1000);
            listener.testResultAvailable += delegate (TestTierConfigurationEntry conf, TestResult result)
            {
                lock (got)
                {
                    if (conf == entry)
                    {
                        got.Add(result);
                    }
                }
                raised.Signal();
            };

            for (int i = 0; i < 1000; i++)
            {
                triggered.Add(new TestResult(i, state.ok, "WMI Service erreichbar", null, TestResultDataType.hashTable));
            }
            Parallel.ForEach(triggered, listener.trigger);

            Assert.True(raised.Wait(5000));
            foreach (TestResult result in triggered)
            {
                Assert.Contains(result, got);
            }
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
