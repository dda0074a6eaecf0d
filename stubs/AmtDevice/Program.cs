// Stand-in for an AMT device, for the stand-in AMT library in stubs/Intel.Manageability:
// it listens on this machine's loopback on AMT's port, reads a username and a password, one
// line each, and answers "OK <version>" to the right credentials, "DENIED" to any other.
// Usage: AmtDevice.exe VERSION USER PASSWORD [PORT]
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;

namespace AmtDevice
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length < 3 || args.Length > 4)
            {
                Console.Error.WriteLine("Usage: AmtDevice.exe VERSION USER PASSWORD [PORT]");
                return 2;
            }
            int port = args.Length == 4 ? int.Parse(args[3]) : 16992;
            var listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            Console.WriteLine("AMT device {0} listening on {1}", args[0], listener.LocalEndpoint);
            var encoding = new UTF8Encoding(false);
            while (true)
            {
                using (TcpClient client = listener.AcceptTcpClient())
                {
                    client.ReceiveTimeout = 10000;
                    try
                    {
                        var reader = new StreamReader(client.GetStream(), encoding);
                        var writer = new StreamWriter(client.GetStream(), encoding);
                        string user = reader.ReadLine();
                        string password = reader.ReadLine();
                        bool admitted = user == args[1] && password == args[2];
                        writer.Write(admitted ? "OK " + args[0] + "\n" : "DENIED\n");
                        writer.Flush();
                        Console.WriteLine("{0} {1}", admitted ? "Answered" : "Refused", user);
                    }
                    catch (IOException)
                    {
                    }
                }
            }
        }
    }
}
