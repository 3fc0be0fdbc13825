using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Text;

class Program
{
    static void Main(string[] args)
    {
        // IP adress and port of camera
        // Use inside Visual Studio : Project Properties -> Debug -> Start options -> Command line arguments: "<ip> <port>"
        string ipServer = "10.10.10.10";
        int portServer = 55002;

        try
        {
            // Allow to change IP adress and port using command line argument
            if (args.Length >= 1)
            {
                ipServer = args[0];             // IP
                // The port is only read when an IP is also given; a non-numeric port throws and
                // ends in the outer catch.
                if (args.Length >= 2)
                    portServer = int.Parse(args[1]);       // Port
            }
            // Création d'un buffer d'octet pour stocker les données reçues ou envoyées
            byte[] buf = new byte[1024];
            Console.WriteLine("Get process temperature (IP " + ipServer + ")...");
            IPAddress ADR = IPAddress.Parse(ipServer);
            // Création du point de terminaison à partir de l'adresse IP et du port
            IPEndPoint IPEND = new IPEndPoint(ADR, portServer);
            // Création d'une socket TCP
            Socket soc = new Socket(ADR.AddressFamily, SocketType.Stream, ProtocolType.Tcp);
            // Ouverture de la connexion TCP
            soc.Connect(IPEND);
            // With a 250 ms timeout, a missing reply delays each round by at most a quarter
            // second, so a key press is seen promptly.
            soc.ReceiveTimeout = 250;   // msec
            // Vérification de la connexion TCP

            if (soc.Connected)
            {
                // message
                List<byte> message = new List<byte>(Encoding.UTF8.GetBytes("IR-MODUL2-CMD"));
                message.AddRange(Encoding.UTF8.GetBytes("?T"));
                message.AddRange(new byte[] { 0x00, 0x00, 0x00, 0x32 });
                Console.WriteLine(" - Connection established and send command !\n");
                Console.WriteLine(" Press any key to abort !\n");
                do
                {
                    // Envoi du message
                    soc.Send(message.ToArray());
                    // Réception du message
                    int Length;
                    try
                    {
                        Length = soc.Receive(buf);
                    }
                    catch (SocketException se) when (se.SocketErrorCode == SocketError.TimedOut)
                    {
                        // A receive timeout is treated as an empty answer so the loop keeps
                        // polling instead of ending in the outer catch.
                        Length = 0;
                    }
                    if (Length > 0)
                    {
                        string s = Encoding.UTF8.GetString(buf, 0, Length);
                        // Line breaks in the reply are turned into spaces so the answer never
                        // pushes the output down to a new row.
                        s = s.Replace("\r", " ");
                        s = s.Replace("\n", " ");
                        // Trailing spaces blank out leftovers from a longer previous answer on the
                        // same console row.
                        Console.WriteLine("Answer : " + s + "                    ");
                    }
                    else
                        Console.WriteLine("ERROR : receive timeout !");
                    // Moves the cursor back up one row so the next answer or timeout message
                    // overwrites this line, which keeps the output on a single line.
                    Console.CursorTop--;
                } while (Console.KeyAvailable == false);
                soc.Close();
            }
        }   // Fin du bloc "try"
        // Traitement des anomalies
        catch (Exception e)
        {
            Console.WriteLine("Unexpected exception : {0}", e.ToString());
        }
    }
}
