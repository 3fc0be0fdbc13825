/*
 * Broadcasts a fixed text request over UDP and, for about one second, prints the network settings
 * decoded from each reply that contains that text. Main binds one socket to the listen port and
 * sends the request to the broadcast address, which the first argument can replace. It then polls
 * with short receive timeouts until the stopwatch passes 1000 ms, decoding each accepted reply at
 * fixed offsets just after the request's length.
 */
using System;
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using System.Text;
/*
	Example UDP Discovery
 */
class Program {
    static void Main(string[] args) {
        try {
            // Setup
            string broadcastIP = "255.255.255.255"; // IP broadcast address to scan
            string request = "IR-MODUL2-BROADCAST"; // fixed preamble payload to send
            // Byte offset of the first decoded field, which is 19 for this request; the
            // post-increments below advance it through each reply.
            int preamble = request.Length;
            int listenPort = 55555; // fixed listener port
            ushort deviceCount = 0;
            if (args.Length > 0) broadcastIP = args[0];
            Console.WriteLine("Discover XI/CSV Ethernet devices (Broadcast IP " + broadcastIP + ")...");
            // Open a socket
            UdpClient client = new UdpClient();
            // The socket listens on the same port the request is sent to.
            client.Client.Bind(new IPEndPoint(IPAddress.Any, listenPort));
            // With a 50 ms timeout, Receive throws when no reply arrives, so the loop can re-check
            // the stopwatch instead of blocking.
            client.Client.ReceiveTimeout = 50;
            IPEndPoint remoteSender = new IPEndPoint(0, 0);
            // Send a broadcast message
            byte[] datagram = Encoding.UTF8.GetBytes(request);
            client.Send(datagram, datagram.Length, broadcastIP, listenPort);
            byte[] receive;
            // Listen to answers from devices
            Stopwatch timer = new Stopwatch();
            timer.Start(); // Start timer to terminate loop after 1 second
            while (timer.ElapsedMilliseconds < 1000) {
                try {
                    // Receive datagram
                    receive = client.Receive(ref remoteSender);
                    // Decoding reads 21 bytes starting at offset 19; a reply too short for those
                    // reads throws and is skipped by the inner catch.
                    if (receive.Length < 39) continue; // must at least contain MAC, IP, netmask, ports
                    // Filter datagram by the request string as preamble
                    if (Encoding.UTF8.GetString(receive).Contains(request)) {
                        // Decode data
                        preamble = request.Length;
                        // Offset is reset per reply; MAC comes from bytes 19 to 24, printed as
                        // two-digit hex.
                        string mac = String.Format("{0:X02}:{1:X02}:{2:X02}:{3:X02}:{4:X02}:{5:X02}",
                            receive[preamble++], receive[preamble++], receive[preamble++], receive[preamble++], receive[preamble++], receive[preamble++]);
                        string staticIP = String.Format("{0}.{1}.{2}.{3}", receive[preamble++], receive[preamble++], receive[preamble++], receive[preamble++]);
                        // Only the value 1 means DHCP; any other byte is reported as STATIC.
                        string IPmode = receive[preamble++] == 1 ? "DHCP" : "STATIC";
                        string netmask = String.Format("{0}.{1}.{2}.{3}", receive[preamble++], receive[preamble++], receive[preamble++], receive[preamble++]);
                        // Ports are two bytes, high byte first: 0x01, 0xF6 gives 1*256+246 = 502.
                        int portCfg = receive[preamble++] * 256 + receive[preamble++];
                        int portCmd = receive[preamble++] * 256 + receive[preamble++];
                        int portModbus = receive[preamble++] * 256 + receive[preamble++];
                        // Output data
                        Console.WriteLine((++deviceCount).ToString("Device : 0"));
                        Console.WriteLine("\t\tcurrent IP :\t" + remoteSender.Address.ToString());
                        Console.WriteLine("\t\tMAC address :\t" + mac);
                        Console.WriteLine("\t\tstatic IP :\t" + staticIP);
                        Console.WriteLine("\t\tIP mode :\t" + IPmode);
                        Console.WriteLine("\t\tNetmask :\t" + netmask);
                        Console.WriteLine("\t\t" + portCfg.ToString("PORT CFG :\t0"));
                        Console.WriteLine("\t\t" + portCmd.ToString("PORT CMD :\t0"));
                        Console.WriteLine("\t\t" + portModbus.ToString("PORT MODBUS :\t0"));
                    }
                } catch (Exception) {
                    // Timeouts and decode errors alike just continue polling until the second
                    // elapses.
                    continue;
                }
            } // timer
            timer.Stop(); // Stop timer
            // End
            client.Close(); // Close socket
        } catch (Exception e) {
            // Reached when setup fails, such as binding to a port already in use.
            Console.WriteLine("Unexpected exception : {0}", e.ToString());
        }
    }
}
