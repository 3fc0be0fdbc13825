// Stand-in for the Ethernet module of the infrared measuring device: not the device, only the little
// that the three tools ask of it, from the values given on its command line.
// Arguments: [MAC] [DHCP|STATIC] [temperature]; started by stubs/device.sh in a network namespace of its own.
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

class Program
{
    static readonly byte[] ip = { 192, 168, 250, 2 }, netmask = { 255, 255, 255, 0 };
    const int portCfg = 55001, portCmd = 55002, portModbus = 502;

    static void Main(string[] args)
    {
        byte[] mac = (args.Length > 0 ? args[0] : "02:00:00:00:00:01").Split(':').Select(b => Convert.ToByte(b, 16)).ToArray();
        byte dhcp = (byte)((args.Length > 1 ? args[1] : "STATIC") == "DHCP" ? 1 : 0);
        byte[] temperature = Encoding.ASCII.GetBytes((args.Length > 2 ? args[2] : "20.0") + "\r\n");

        // Configuration port: a 20-byte request whose byte 15 selects the value, answered in 4 bytes.
        Serve(portCfg, 20, "IR-MODUL2-CONF", request => request[15] switch
        {
            0x01 => new byte[] { 0, mac[0], mac[1], mac[2] },
            0x00 => new byte[] { 0, mac[3], mac[4], mac[5] },
            0x02 => new byte[] { 0, 0, 0, dhcp },
            0x03 => ip,
            0x04 => netmask,
            0x07 => Port(portCfg),
            0x05 => Port(portCmd),
            0x06 => Port(portModbus),
            _ => null,
        });
        // Command port: "?T" after the header asks for the process temperature.
        Serve(portCmd, 19, "IR-MODUL2-CMD?T", request => temperature);

        // Discovery: the request, then MAC, static IP, IP mode, netmask and the three ports.
        byte[] discovery = Encoding.ASCII.GetBytes("IR-MODUL2-BROADCAST");
        byte[] answer = discovery.Concat(mac).Concat(ip).Append(dhcp).Concat(netmask)
            .Concat(new[] { portCfg, portCmd, portModbus }.SelectMany(port => Port(port).Skip(2))).ToArray();
        UdpClient udp = new UdpClient(55555);
        while (true)
        {
            IPEndPoint sender = new IPEndPoint(IPAddress.Any, 0);
            if (udp.Receive(ref sender).SequenceEqual(discovery))
                udp.Send(answer, answer.Length, sender);
        }
    }

    static byte[] Port(int port) => new byte[] { 0, 0, (byte)(port >> 8), (byte)port };

    // Serves requests of a fixed size on a TCP port; those that start with the header get the answer, if any.
    static void Serve(int port, int size, string header, Func<byte[], byte[]> answer)
    {
        TcpListener listener = new TcpListener(IPAddress.Any, port);
        listener.Start();
        new Thread(() =>
        {
            while (true)
            {
                TcpClient client = listener.AcceptTcpClient();
                new Thread(() =>
                {
                    using NetworkStream stream = client.GetStream();
                    byte[] request = new byte[size];
                    try
                    {
                        while (true)
                        {
                            stream.ReadExactly(request);
                            byte[] reply = Encoding.ASCII.GetString(request).StartsWith(header) ? answer(request) : null;
                            if (reply != null) stream.Write(reply);
                        }
                    }
                    catch (IOException) { } // the peer has closed the connection
                    client.Close();
                }).Start();
            }
        }).Start();
    }
}
