// Stand-in for the AMT library and the device behind it: only the members this project calls.
// Create connects to the host on AMT's port (16992, or 16993 when TLS is asked for; the
// connection itself is plain), sends the username and the password, one line each, and reads
// the firmware version that the device answers ("OK major.minor"), or fails.
// The device that answers is stubs/AmtDevice.
using System;
using System.IO;
using System.Net.Sockets;
using System.Text;

namespace Intel.Manageability
{
    /// <summary>Where and as whom to reach an AMT device.</summary>
    public class ConnectionInfo
    {
        public ConnectionInfo(string host, string userName, string password, bool useTls)
        {
            Host = host;
            UserName = userName;
            Password = password;
            UseTls = useTls;
        }

        public string Host { get; private set; }
        public string UserName { get; private set; }
        public string Password { get; private set; }
        public bool UseTls { get; private set; }
    }

    /// <summary>An AMT device that has been reached.</summary>
    public interface IAMTInstance
    {
        int MajorVersion { get; }
        int MinorVersion { get; }
    }

    /// <summary>Reaches AMT devices.</summary>
    public static class AMTInstanceFactory
    {
        const int HttpPort = 16992;
        const int TlsPort = 16993;

        public static IAMTInstance Create(ConnectionInfo connectionInfo)
        {
            if (connectionInfo == null)
            {
                throw new ArgumentNullException("connectionInfo");
            }
            using (var client = new TcpClient())
            {
                client.ReceiveTimeout = 10000;
                client.Connect(connectionInfo.Host, connectionInfo.UseTls ? TlsPort : HttpPort);
                var encoding = new UTF8Encoding(false);
                using (var writer = new StreamWriter(client.GetStream(), encoding))
                using (var reader = new StreamReader(client.GetStream(), encoding))
                {
                    writer.Write(connectionInfo.UserName + "\n" + connectionInfo.Password + "\n");
                    writer.Flush();
                    string answer = reader.ReadLine();
                    if (answer == null || !answer.StartsWith("OK ", StringComparison.Ordinal))
                    {
                        throw new UnauthorizedAccessException("The AMT device at " + connectionInfo.Host + " refused the credentials.");
                    }
                    string[] version = answer.Substring(3).Split('.');
                    return new AmtInstance(int.Parse(version[0]), version.Length > 1 ? int.Parse(version[1]) : 0);
                }
            }
        }

        class AmtInstance : IAMTInstance
        {
            public AmtInstance(int major, int minor)
            {
                MajorVersion = major;
                MinorVersion = minor;
            }

            public int MajorVersion { get; private set; }
            public int MinorVersion { get; private set; }
        }
    }
}
