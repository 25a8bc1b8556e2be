// Stand-in SCPI instrument: a TCP listener on 127.0.0.1 that tests host in place of a signal
// generator reached as TCPIP0::127.0.0.1::<Port>::SOCKET. It answers "*IDN?" with the identity
// it is given and "*OPC?" with 1, leaves every other query unanswered, and records every
// command (newline-terminated) and every definite-length block (#<digits><length><bytes>) it
// receives; in the recorded command a block stands as its header.
using System.Net;
using System.Net.Sockets;
using System.Text;

namespace UltraStation.Stubs.Instrument
{
    public sealed class StandInInstrument : IDisposable
    {
        private readonly TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
        private readonly List<TcpClient> clients = new List<TcpClient>();
        private readonly string identity;

        public int Port { get; }
        public List<string> Commands { get; } = new List<string>();
        public List<byte[]> Blocks { get; } = new List<byte[]>();

        public StandInInstrument(string identity)
        {
            this.identity = identity;
            listener.Start();
            Port = ((IPEndPoint)listener.LocalEndpoint).Port;
            Task.Run(Accept);
        }

        public void Dispose()
        {
            listener.Stop();
            lock (clients)
            {
                clients.ForEach(client => client.Close());
            }
        }

        private void Accept()
        {
            try
            {
                while (true)
                {
                    TcpClient client = listener.AcceptTcpClient();
                    lock (clients)
                    {
                        clients.Add(client);
                    }
                    Task.Run(() => Serve(client));
                }
            }
            catch (SocketException)
            {
            }
        }

        private void Serve(TcpClient client)
        {
            try
            {
                NetworkStream stream = client.GetStream();
                BufferedStream input = new BufferedStream(stream);
                StringBuilder command = new StringBuilder();
                int b;
                while ((b = input.ReadByte()) >= 0)
                {
                    if (b == '#')
                    {
                        int digits = input.ReadByte() - '0';
                        if (digits >= 1 && digits <= 9)
                        {
                            int length = int.Parse(Encoding.ASCII.GetString(ReadExactly(input, digits)));
                            byte[] block = ReadExactly(input, length);
                            lock (Blocks)
                            {
                                Blocks.Add(block);
                            }
                            command.Append('#').Append(digits).Append(length);
                            continue;
                        }
                        command.Append('#');
                        b = digits + '0';
                    }
                    if (b != '\n')
                    {
                        command.Append((char)b);
                        continue;
                    }
                    string text = command.ToString().Trim();
                    command.Clear();
                    lock (Commands)
                    {
                        Commands.Add(text);
                    }
                    string answer = text.ToUpperInvariant() switch { "*IDN?" => identity, "*OPC?" => "1", _ => null };
                    if (answer != null)
                    {
                        byte[] reply = Encoding.ASCII.GetBytes(answer + "\n");
                        stream.Write(reply, 0, reply.Length);
                    }
                }
            }
            catch (Exception e) when (e is IOException || e is ObjectDisposedException)
            {
            }
        }

        private static byte[] ReadExactly(Stream input, int count)
        {
            byte[] data = new byte[count];
            input.ReadExactly(data, 0, count);
            return data;
        }
    }
}
