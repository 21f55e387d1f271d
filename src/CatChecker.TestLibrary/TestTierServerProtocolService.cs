using System;
using System.Net.Sockets;

using System.Runtime.Serialization.Formatters.Binary;
using System.IO;

using CatChecker.Library.Log;

namespace CatChecker.TestLibrary
{
    /// <summary>
    /// Service-Class to manage the tranfer of Data over TCP Protocol
    /// </summary>
    public class TestTierServerProtocolService
    {
        /// <summary>
        /// TCP stream used for the transfer
        /// </summary>
        public NetworkStream stream
        {
            get { return this._stream; }
            set { this._stream = value; }
        }
        /// <summary>
        /// SDU to be transferred
        /// </summary>
        public TestTierServerProtocolServiceDataUnit sdu
        {
            set { this._sdu = value; }
        }

        private ILogger logger = LoggerFactory.getInstance(typeof(TestTierServerProtocolService));
        private Type[] _extraTypes = { typeof(TestSetup), typeof(CatChecker.Library.LoginItem), typeof(CatChecker.TestLibrary.TestTierConfigurationEntry), typeof(CatChecker.TestLibrary.TestResult), typeof(System.Collections.Hashtable), typeof(CatChecker.Library.CatCheckerDataSet.KeyValueDataTable), typeof(System.Data.DataSet) };
        private NetworkStream _stream = null;
        private TestTierServerProtocolServiceDataUnit _sdu = null;

        /// <summary>
        /// Empty CTOR 
        /// </summary>
        public TestTierServerProtocolService() {  }
        ~TestTierServerProtocolService() 
        {
            this._sdu = null;
            this._stream = null;
        }
        /// <summary>
        /// TCP-specific CTOR
        /// </summary>
        /// <param name="stream"></param>
        public TestTierServerProtocolService(NetworkStream stream)
        {
            this._stream = stream;
        }
        /// <summary>
        /// TCP- and SDU-specific CTOR
        /// </summary>
        /// <param name="sdu"></param>
        /// <param name="stream"></param>
        public TestTierServerProtocolService(TestTierServerProtocolServiceDataUnit sdu, NetworkStream stream)
        {
            this._sdu = sdu;
            this._stream = stream;
        }

        public int getDataSizeForSDU(TestTierServerProtocolServiceDataUnit sdu)
        {
            BinaryFormatter binaryFormatter = new BinaryFormatter();
            MemoryStream memoryStream = new MemoryStream();
            binaryFormatter.Serialize(memoryStream, sdu ?? _sdu);
            return (int)memoryStream.Length;        
        }

        /// <summary>
        /// Pushes a serialized SDU over a TCP clientSocket
        /// </summary>
        /// <param name="clientSocket"></param>
        public void pushData(TcpClient clientSocket)
        {
            try
            {
                BinaryFormatter binaryFormatter = new BinaryFormatter();
                MemoryStream memoryStream = new MemoryStream();
                binaryFormatter.Serialize(memoryStream, _sdu);

                int tmpSendBufferSize = clientSocket.SendBufferSize;
                if(memoryStream.Length > clientSocket.SendBufferSize) {
                    clientSocket.SendBufferSize = (int)memoryStream.Length;
                }
                _stream.Write(memoryStream.GetBuffer(), 0, (int)memoryStream.Length);
                if(memoryStream.Length > tmpSendBufferSize) {
                    clientSocket.SendBufferSize = tmpSendBufferSize;
                }
            }
            catch (Exception ex)
            {
                logger.error(ex.ToString());
                throw;
            }
        }

        /// <summary>
        /// Pulls a serialized SDU over a TCP clientSocket
        /// </summary>
        /// <param name="clientSocket"></param>
        /// <returns></returns>
        public TestTierServerProtocolServiceDataUnit getData(TcpClient clientSocket, int recieveSize = -1)
        {
            TestTierServerProtocolServiceDataUnit returnedSDU = null;
            BinaryFormatter binaryFormatter = new BinaryFormatter();
            MemoryStream memoryStream = new MemoryStream();

            int bytesRead = 0;
            int totalBytes = 0;
            do
            {
                do
                {
                    Byte[] buffer = new Byte[clientSocket.ReceiveBufferSize + 1];
                    bytesRead = _stream.Read(buffer, 0, buffer.Length);
                    totalBytes += bytesRead;
                    memoryStream.Write(buffer, 0, bytesRead);
                } while (_stream.DataAvailable);
                System.Threading.Thread.Sleep(50);
            } while ((recieveSize < 0 ? _stream.DataAvailable : totalBytes < recieveSize) && bytesRead > 0);
            memoryStream.Position = 0;
            returnedSDU = (TestTierServerProtocolServiceDataUnit)binaryFormatter.Deserialize(memoryStream);

            return returnedSDU;
        }
    }

    /// <summary>
    /// Serializable SDU datastructure to combine different data in one class
    /// </summary>
    [Serializable]
    public class TestTierServerProtocolServiceDataUnit
    {
        private TestTierServerProtocol.protocolCommands _protocolCommand;
        private Object _data;

        /// <summary>
        /// Command of the SDU - s. Documentation
        /// </summary>
        public TestTierServerProtocol.protocolCommands protocolCommand
        {
            get { return this._protocolCommand; }
            set { this._protocolCommand = value; }
        }
        /// <summary>
        /// data-Object to be serialized
        /// </summary>
        public Object data
        {
            get { return this._data; }
            set { this._data = value; }
        }
        public override string ToString()
        {
            return "TCPCommand: " + this.protocolCommand.ToString() + "; Data: " + this.data;
        }
    }
}

/*
    Anmerkungen zur Protokollbeschreibung:
	
	Synchrone Datenübergabe:
	
	  CAT_Checker -TCP-> ProtocolService -sync-> CAT_CheckerTestProcessor
	  CAT_Checker <-TCP- ProtocolService <-sync- CAT_CheckerTestProcessor
	  
	  CAT_Checker -TCP(
						->SDU([synreq] TCP_TESTCONFIGURATION)
						->[stream] CATCheckerTestProcessorConfigurationList
						)
	  	      -> ProtocolService(SDU responseChain)
              -> sync(CATCheckerTestProcessorConfigurationList) -> 
              -> ProtocolService 
              -> TCP(<- <- <- <- <- <- <- - ) -> CAT_Checker

	*/
