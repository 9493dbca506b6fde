// Stand-in for the application server's host: serves AppService over WCF's net.tcp framing on
// 127.0.0.1, one connection a session. Names, namespace and actions come from the contract's
// attributes.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Runtime.Serialization;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.Threading;
using System.Threading.Tasks;
using System.Xml;
using KNmRdfonBD.ServiceReference;

namespace AppServer
{
    public class NetTcpHost
    {
        private static readonly string Ns = typeof(IAppServerService).GetCustomAttribute<ServiceContractAttribute>().Namespace;
        private static readonly Dictionary<string, MethodInfo> Operations = typeof(IAppServerService).GetMethods()
            .ToDictionary(m => m.GetCustomAttribute<OperationContractAttribute>().Action);
        private static readonly Type[] KnownTypes = { typeof(object[]) };
        private static readonly BufferManager Buffers = BufferManager.CreateBufferManager(0, int.MaxValue);

        private readonly Dictionary<string, List<object>> tables = new Dictionary<string, List<object>>();
        private readonly List<TcpClient> clients = new List<TcpClient>();
        private TcpListener listener;

        public int Port { get; private set; }

        public NetTcpHost(int port)
        {
            Port = port;
        }

        public static void Main(string[] args)
        {
            NetTcpHost host = new NetTcpHost(int.Parse(args[0]));
            host.Start();
            Console.WriteLine("Servidor de aplicaciones en net.tcp://127.0.0.1:" + host.Port + "/");
            Thread.Sleep(Timeout.Infinite);
        }

        public void Start()
        {
            listener = new TcpListener(IPAddress.Loopback, Port);
            listener.Start();
            Port = ((IPEndPoint)listener.LocalEndpoint).Port;
            TcpListener current = listener;
            Task.Run(() => Accept(current));
        }

        /// <summary>Stops listening and closes every open connection, so its client sees it drop.</summary>
        public void Stop()
        {
            listener.Stop();
            lock (clients)
            {
                clients.ForEach(c => c.Close());
                clients.Clear();
            }
        }

        private async Task Accept(TcpListener current)
        {
            try
            {
                while (true)
                {
                    TcpClient client = await current.AcceptTcpClientAsync();
                    lock (clients)
                    {
                        clients.Add(client);
                    }
                    _ = Task.Run(() => Serve(client));
                }
            }
            catch (Exception)
            {
                // The listener was stopped.
            }
        }

        private void Serve(TcpClient client)
        {
            try
            {
                using (client)
                {
                    Stream stream = client.GetStream();
                    MessageEncoder encoder = new BinaryMessageEncodingBindingElement().CreateMessageEncoderFactory().CreateSessionEncoder();
                    AppService service = new AppService(tables);
                    // Preamble: version, mode, via and encoding records up to Preamble End.
                    for (int record = stream.ReadByte(); record != 0x0C; record = stream.ReadByte())
                    {
                        int skip = record == 0x00 ? 2 : record == 0x01 || record == 0x03 ? 1 : record == 0x02 || record == 0x04 ? ReadSize(stream) : throw new IOException("registro " + record);
                        stream.ReadExactly(new byte[skip]);
                    }
                    stream.WriteByte(0x0B);
                    for (int record = stream.ReadByte(); record == 0x06; record = stream.ReadByte())
                    {
                        byte[] body = new byte[ReadSize(stream)];
                        stream.ReadExactly(body);
                        Message reply = Dispatch(service, encoder.ReadMessage(new ArraySegment<byte>(body), Buffers, encoder.ContentType));
                        ArraySegment<byte> bytes = encoder.WriteMessage(reply, int.MaxValue, Buffers);
                        stream.WriteByte(0x06);
                        WriteSize(stream, bytes.Count);
                        stream.Write(bytes.Array, bytes.Offset, bytes.Count);
                    }
                    // End record (or a dropped connection): answer End and close.
                    stream.WriteByte(0x07);
                }
            }
            catch (Exception)
            {
                // The connection dropped or was closed by Stop.
            }
            lock (clients)
            {
                clients.Remove(client);
            }
        }

        private static Message Dispatch(AppService service, Message request)
        {
            Message reply;
            try
            {
                MethodInfo method = Operations[request.Headers.Action];
                ParameterInfo[] parameters = method.GetParameters();
                object[] args = new object[parameters.Length];
                XmlDictionaryReader reader = request.GetReaderAtBodyContents();
                reader.ReadStartElement(method.Name, Ns);
                foreach (ParameterInfo p in parameters.Where(p => !p.IsOut))
                {
                    args[p.Position] = Serializer(p.ParameterType, p.Name).ReadObject(reader);
                }
                object result;
                try
                {
                    result = method.Invoke(service, args);
                }
                catch (TargetInvocationException Ex)
                {
                    throw Ex.InnerException;
                }
                OperationContractAttribute contract = method.GetCustomAttribute<OperationContractAttribute>();
                reply = Message.CreateMessage(request.Version, contract.ReplyAction, new ReplyBody(method, result, args));
            }
            catch (Exception Ex)
            {
                reply = Message.CreateMessage(request.Version, "http://www.w3.org/2005/08/addressing/soap/fault", new FaultBody(Ex.Message));
            }
            reply.Headers.RelatesTo = request.Headers.MessageId;
            return reply;
        }

        private static DataContractSerializer Serializer(Type type, string name)
        {
            return new DataContractSerializer(type.IsByRef ? type.GetElementType() : type, name, Ns, KnownTypes);
        }

        private static int ReadSize(Stream stream)
        {
            int size = 0;
            for (int shift = 0; ; shift += 7)
            {
                int b = stream.ReadByte();
                if (b < 0)
                {
                    throw new EndOfStreamException();
                }
                size |= (b & 0x7F) << shift;
                if ((b & 0x80) == 0)
                {
                    return size;
                }
            }
        }

        private static void WriteSize(Stream stream, int size)
        {
            for (; size >= 0x80; size >>= 7)
            {
                stream.WriteByte((byte)(size | 0x80));
            }
            stream.WriteByte((byte)size);
        }

        /// <summary>{Operation}Response: {Operation}Result unless void, then each ref and out parameter.</summary>
        private class ReplyBody : BodyWriter
        {
            private readonly MethodInfo method;
            private readonly object result;
            private readonly object[] args;

            public ReplyBody(MethodInfo method, object result, object[] args) : base(true)
            {
                this.method = method;
                this.result = result;
                this.args = args;
            }

            protected override void OnWriteBodyContents(XmlDictionaryWriter writer)
            {
                writer.WriteStartElement(method.Name + "Response", Ns);
                if (method.ReturnType != typeof(void))
                {
                    Serializer(method.ReturnType, method.Name + "Result").WriteObject(writer, result);
                }
                foreach (ParameterInfo p in method.GetParameters().Where(p => p.ParameterType.IsByRef))
                {
                    Serializer(p.ParameterType, p.Name).WriteObject(writer, args[p.Position]);
                }
                writer.WriteEndElement();
            }
        }

        /// <summary>SOAP 1.2 fault: Code Receiver, Reason the exception's message.</summary>
        private class FaultBody : BodyWriter
        {
            private const string Soap12 = "http://www.w3.org/2003/05/soap-envelope";
            private readonly string reason;

            public FaultBody(string reason) : base(true)
            {
                this.reason = reason;
            }

            protected override void OnWriteBodyContents(XmlDictionaryWriter writer)
            {
                writer.WriteStartElement("Fault", Soap12);
                writer.WriteStartElement("Code", Soap12);
                writer.WriteElementString("Value", Soap12, writer.LookupPrefix(Soap12) + ":Receiver");
                writer.WriteEndElement();
                writer.WriteStartElement("Reason", Soap12);
                writer.WriteStartElement("Text", Soap12);
                writer.WriteAttributeString("xml", "lang", null, "es");
                writer.WriteString(reason);
                writer.WriteEndElement();
                writer.WriteEndElement();
                writer.WriteEndElement();
            }
        }
    }
}
