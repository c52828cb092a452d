using System;
using System.IO;
using System.Net.Sockets;
using System.Runtime.Serialization;
using System.Text;
using Obnevio.Connector.Utils;

namespace Obnevio.Connector.FirefoxRemoteDebugging
{
    /// <summary>
    /// A connection to the Firefox debugger server. Packets travel as "length:json", the length counting UTF-8 bytes.
    /// </summary>
    internal interface IFirefoxConnection
    {
        /// <summary>
        /// Opens the connection and returns the greeting packet of the server.
        /// </summary>
        string Connect();

        void Send(string packet);

        /// <summary>
        /// Returns the next whole packet, or null when none comes in time or the connection is closed.
        /// </summary>
        string Receive();

        void Close();
    }

    /// <summary>
    /// Plain TCP connection to the debugger server.
    /// </summary>
    internal class TcpClientConnection : IFirefoxConnection
    {
        private static readonly LogWrapper log = LogWrapper.GetLogger("Svc.FFTcpClientConnection");
        private const int ReadTimeout = 30000;

        private string _host;
        private int _port;
        private TcpClient _client;
        private NetworkStream _stream;

        public TcpClientConnection(string host, int port)
        {
            _host = host;
            _port = port;
        }

        public string Connect()
        {
            _client = new TcpClient(_host, _port);
            _stream = _client.GetStream();
            _stream.ReadTimeout = ReadTimeout;
            return Receive();
        }

        public void Send(string packet)
        {
            byte[] bytes = Encoding.UTF8.GetBytes(packet);
            _stream.Write(bytes, 0, bytes.Length);
        }

        public string Receive()
        {
            try
            {
                // The length prefix is read byte by byte up to the colon, then exactly that many bytes.
                int length = 0;
                int b;
                while ((b = _stream.ReadByte()) != ':')
                {
                    if (b < '0' || b > '9')
                        return null;
                    length = length * 10 + (b - '0');
                }
                byte[] body = new byte[length];
                int read = 0;
                while (read < length)
                {
                    int n = _stream.Read(body, read, length - read);
                    if (n == 0)
                        return null;
                    read += n;
                }
                return $"{length}:{Encoding.UTF8.GetString(body)}";
            }
            catch (IOException ex)
            {
                log.Error("Could not read from the debugger server.", ex);
                return null;
            }
        }

        public void Close()
        {
            if (_client != null)
                _client.Close();
        }
    }

    /// <summary>
    /// Sends one request and collects the packets that answer it: those from the actor the request went to. Other
    /// packets (notices of other actors, tab list changes, frame updates) are skipped. evaluateJSAsync answers twice,
    /// first with the result id and later with the evaluation result, so both are waited for.
    /// </summary>
    internal class WSSendRequest
    {
        private IFirefoxConnection _connection;

        public WSSendRequest(IFirefoxConnection connection)
        {
            _connection = connection;
        }

        public string SendRequest(string request)
        {
            if (request == null)
                return null;
            PacketHeader req = JSOperation.Deserialize<PacketHeader>(request.Substring(request.IndexOf(':') + 1));
            _connection.Send(request);
            StringBuilder reply = new StringBuilder();
            string packet;
            while ((packet = _connection.Receive()) != null)
            {
                PacketHeader res = JSOperation.Deserialize<PacketHeader>(packet.Substring(packet.IndexOf(':') + 1));
                // A packet with a type of its own is a notice, unless it is the result or the detach the request awaits.
                if (res == null || res.from != req.to || (res.type != null && res.type != "evaluationResult" && res.type != "detached"))
                    continue;
                reply.Append(packet);
                if (req.type != "evaluateJSAsync" || res.type == "evaluationResult")
                    break;
            }
            return reply.Length == 0 ? null : reply.ToString();
        }

        [DataContract]
        private class PacketHeader
        {
            [DataMember]
            public string to { get; set; }
            [DataMember]
            public string from { get; set; }
            [DataMember]
            public string type { get; set; }
        }
    }
}
