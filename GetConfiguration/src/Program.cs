using System;
using System.Net;
using System.Net.Sockets;
using System.Collections.Generic;
using System.Text;

class Program
{
    static void Main(string[] args)
    {
        // data
        string ipAddr = "10.10.10.10";
        int port = 55001;
        // Shared by every reply; only the first 4 bytes are ever read, so later replies overwrite
        // earlier ones.
        byte[] dataBuf = new byte[1024];

        try
        {
            if (args.Length >= 1)
            {
                ipAddr = args[0];
                if (args.Length >= 2)
                {
                    // A non-numeric or out-of-range port makes int.Parse throw, which the catch at
                    // the end prints.
                    port = int.Parse(args[1]);
                }
            }
            Console.WriteLine("Get configuration (IP " + ipAddr + ")...");

            // Establish the remote endpoint for the socket.
            IPAddress ipAddress = IPAddress.Parse(ipAddr);
            IPEndPoint remoteEP = new IPEndPoint(ipAddress, port);

            // Creation TCP/IP Socket using Socket Class
            Socket serverSock = new Socket(ipAddress.AddressFamily, SocketType.Stream, ProtocolType.Tcp);

            // Connect Socket to the remote endpoint using method Connect()
            serverSock.Connect(remoteEP);
            // A Receive that waits longer than 100 ms throws a SocketException, which goes to the
            // catch rather than to the bTimeout message.
            serverSock.ReceiveTimeout = 100;

            // We print that we are connected
            if (serverSock.Connected)
            {
                Console.WriteLine(" - Connection established !\n");
                Console.WriteLine("current configuration :\n");

                // création de la commande
                List<byte> reqBufString = new List<byte>(Encoding.UTF8.GetBytes("IR-MODUL2-CONF"));
                // The request is the 14 text bytes plus these 6, so 20 bytes in all. Index Count-5
                // (15) is the 0x01 here and acts as the item selector; 0x01 asks for the first
                // half of the MAC.
                byte[] end = new byte[6] { 0x00, 0x01, 0xFF, 0xFF, 0xFF, 0xFF };
                reqBufString.AddRange(end);

                // envoi commande
                serverSock.Send(reqBufString.ToArray());

                // acquittement
                int nbBytes = serverSock.Receive(dataBuf);


                // activite reseau : MAC
                bool bTimeout = true;
                // Only a 4-byte reply counts. Zero bytes (peer closed) or any other length skips
                // the rest and leaves bTimeout true.
                if (nbBytes == 4)
                {
                    // get MAC
                    string MAC = string.Format("{0:X02}:{1:X02}:{2:X02}:", dataBuf[1], dataBuf[2], dataBuf[3]);

                    // envoi commande
                    reqBufString[reqBufString.Count - 5] = 0x00;
                    serverSock.Send(reqBufString.ToArray());

                    // acquittement
                    nbBytes = serverSock.Receive(dataBuf);

                    // activite reseau : MAC
                    if (nbBytes == 4)
                    {
                        // get MAC
                        MAC += string.Format("{0:X02}:{1:X02}:{2:X02}", dataBuf[1], dataBuf[2], dataBuf[3]);

                        // print
                        Console.WriteLine("\t\tMAC address :\t" + MAC);

                        // envoi commande : IP mode
                        reqBufString[reqBufString.Count - 5] = 0x02;
                        serverSock.Send(reqBufString.ToArray());

                        // acquittement : IP mode
                        nbBytes = serverSock.Receive(dataBuf);

                        // activite reseau : IP mode
                        if (nbBytes == 4)
                        {
                            // get mode
                            string mode = dataBuf[3] == 0x01 ? "DHCP" : "STATIC";

                            // print
                            Console.WriteLine("\t\tIP mode :\t" + mode);

                            // envoi commande : IP
                            reqBufString[reqBufString.Count-5] = 0x03;
                            serverSock.Send(reqBufString.ToArray());

                            // acquittement : IP
                            nbBytes = serverSock.Receive(dataBuf);

                            // activite reseau : IP
                            if (nbBytes == 4)
                            {
                                // get IP
                                string ip = string.Format("{0}.{1}.{2}.{3}", dataBuf[0], dataBuf[1], dataBuf[2], dataBuf[3]);

                                // print
                                Console.WriteLine("\t\tstatic IP :\t" + ip);

                                // envoi commande : netmask
                                reqBufString[reqBufString.Count-5] = 0x04;
                                serverSock.Send(reqBufString.ToArray());

                                // acquittement : netmask
                                nbBytes = serverSock.Receive(dataBuf);

                                // activite reseau : netmask
                                if (nbBytes == 4)
                                {
                                    // get netmask
                                    string mask = string.Format("{0}.{1}.{2}.{3}", dataBuf[0], dataBuf[1], dataBuf[2], dataBuf[3]);

                                    // print
                                    Console.WriteLine("\t\tNetmask :\t" + mask);

                                    // envoi commande : port cfg
                                    reqBufString[reqBufString.Count - 5] = 0x07;
                                    // Port selectors are sent in the order 0x07, 0x05, 0x06,
                                    // matching the printed order CFG, CMD, MODBUS rather than
                                    // numeric order.
                                    serverSock.Send(reqBufString.ToArray());

                                    // acquittement : port cfg
                                    nbBytes = serverSock.Receive(dataBuf);

                                    // activite reseau : port cfg
                                    if (nbBytes == 4)
                                    {
                                        // print
                                        int port_temp = dataBuf[2] * 256 + dataBuf[3];
                                        // In this custom numeric format the letters, colon and tab
                                        // are copied literally and "0" is replaced by the number.
                                        // With 8080 it prints "PORT CFG :", a tab, then 8080.
                                        Console.WriteLine("\t\t" + port_temp.ToString("PORT CFG :\t0"));

                                        // envoi commande : port cmd
                                        reqBufString[reqBufString.Count-5] = 0x05;
                                        serverSock.Send(reqBufString.ToArray());

                                        // acquittement : port cmd
                                        nbBytes = serverSock.Receive(dataBuf);

                                        // activite reseau : port cmd
                                        if (nbBytes == 4)
                                        {
                                            // print
                                            port_temp = dataBuf[2] * 256 + dataBuf[3];
                                            // Same decoding as the configuration port, from the
                                            // reply to selector 0x05.
                                            Console.WriteLine("\t\t" + port_temp.ToString("PORT CMD :\t0"));

                                            // envoi commande : port modbus
                                            reqBufString[reqBufString.Count - 5] = 0x06;
                                            serverSock.Send(reqBufString.ToArray());

                                            // acquittement : port modbus
                                            nbBytes = serverSock.Receive(dataBuf);

                                            // activite reseau : port modbus
                                            if (nbBytes == 4)
                                            {
                                                // print
                                                port_temp = dataBuf[2] * 256 + dataBuf[3];
                                                // Same decoding again, from the reply to selector
                                                // 0x06.
                                                Console.WriteLine("\t\t" + port_temp.ToString("PORT MODBUS :\t0"));

                                                // Ok
                                                bTimeout = false;
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                // Printed for a wrong-length reply at any step; replies already decoded have been
                // printed by then.
                if (bTimeout)
                    Console.WriteLine("ERROR : receive timeout !");

                // Close Socket using the method Close()
                serverSock.Close();
            }

        }
        catch (Exception exp)
        {
            // Also catches bad arguments, address parse errors, refused connections and receive
            // timeouts. It prints the full exception text.
            Console.WriteLine("Unexpected exception : {0}", exp.ToString());
        }
    }
}
