using System;

using ObjectDAL;
using RalbeBexCommon;
using RalbeBexCommon.Logging;
using RalbeBexCommon.ObjectModel;

namespace ClientRegistry
{
    /// <summary>
    /// Keeps client systems in an object store.
    /// Usage:
    ///   ClientRegistry.exe STORE HOST [ALIAS [USER PASSWORD]]  adds a client, logs it, lists the clients and the log
    ///   ClientRegistry.exe STORE --amt CLIENT_ID               asks the client's AMT device for its firmware version
    /// STORE is an XML file, or a SQL Server connection string (anything that holds '=').
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length < 2 || (args[1] == "--amt" && args.Length != 3))
            {
                Console.Error.WriteLine("Usage: ClientRegistry.exe STORE HOST [ALIAS [USER PASSWORD]]");
                Console.Error.WriteLine("       ClientRegistry.exe STORE --amt CLIENT_ID");
                return 2;
            }
            ObjectStore.Instance = args[0].Contains("=") ? (IObjectStore)new SqlStore(args[0]) : new XmlObjectStore(args[0]);

            if (args[1] == "--amt")
            {
                Client stored = ClientStore.GetClient(int.Parse(args[2]));
                Console.WriteLine("AMT firmware version of {0}: {1}", stored.Alias, new SystemQuery(stored).GetAMTFirmwareVersion());
                return 0;
            }

            var client = new Client();
            client.AmtDevice = new AmtDevice(args[1], args.Length > 4 ? new Credential(args[3], args[4]) : null);
            if (args.Length > 2)
            {
                client.Alias = args[2];
            }
            if (!client.IsValid)
            {
                Console.Error.WriteLine(client.Error);
                return 1;
            }
            try
            {
                ClientStore.AddClient(client);
            }
            catch (DuplicateAliasException ex)
            {
                Console.Error.WriteLine(ex.Message);
                return 1;
            }
            ObjectStore.Instance.Commit();
            LogStore.Add(new LogMessage("Added client " + client.Alias + " (" + client.AmtDevice.Host + ")", LogMessageType.Information, client));

            foreach (Client listed in ClientStore.GetClients())
            {
                Console.WriteLine("{0}\t{1}\t{2}\t{3}", listed.UniqueID, listed.Alias, listed.AmtDevice.Host, listed.AmtDevice.VersionInfo);
            }
            foreach (LogMessage message in LogStore.AllLogs)
            {
                Console.WriteLine("Log: {0:s} {1} {2}: {3}", message.TimeStamp, message.Type, message.Alias, message.LogMessageString);
            }
            return 0;
        }
    }
}
