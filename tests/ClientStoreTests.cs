/*
 * Tests the client and plug-in stores against an XML-backed object store. Each store test starts
 * from a new file through TestStore, makes changes and commits, then opens a second XmlObjectStore
 * on the same file, so later checks see what the first store committed. Along the way the tests
 * check case-insensitive duplicate detection, that each change event fires for the call it
 * surrounds, and removal. The theory checks the hostname validation messages on their own.
 */
using System;
using System.Linq;
using System.Threading;
using ObjectDAL;
using RalbeBexCommon;
using RalbeBexCommon.ObjectModel;
using RalbeBexCommon.Properties;
using Xunit;

namespace RemotePowerManagement.Tests
{
    public class ClientStoreTests
    {
        static Client NewClient(string host, string alias)
        {
            return new Client { AmtDevice = new AmtDevice(host, new Credential("admin", "secret")), Alias = alias };
        }

        [Fact]
        public void ClientsAreAddedReadBackUpdatedAndRemoved()
        {
            string file = TestStore.NewFile();
            TestStore.Use(new XmlObjectStore(file));
            // Each handler is attached around one call only, so the final {1, 1, 1} check shows
            // exactly one event for that add, that update and that remove.
            int added = 0, updated = 0, removed = 0;
            ClientStore.ClientAddedEventHandler onAdded = (s, e) => added++;
            ClientStore.ClientUpdatedEventHandler onUpdated = (s, e) => updated++;
            ClientStore.ClientRemovedEventHandler onRemoved = (s, e) => removed++;

            Client client = NewClient("pc1.example.com", "Desk");
            client.Type = SystemType.Laptop;
            client.CustomColumn1Header = "Room";
            client.CustomColumn1Value = "4";
            client.AmtDevice.UseTls = true;
            ClientStore.ClientAdded += onAdded;
            ClientStore.AddClient(client);
            ClientStore.ClientAdded -= onAdded;
            // This host differs from the first client's only in case, and it is rejected with the
            // hostname message rather than the alias one, so host names are compared without
            // regard to case. The exception type is DuplicateAliasException in both cases.
            var duplicate = Assert.Throws<DuplicateAliasException>(() => ClientStore.AddClient(NewClient("PC1.Example.COM", "Other")));
            Assert.Equal(Resources.DuplicateHostnameMessage, duplicate.Message);
            // The store opened next on the same file reads what this commit wrote, so the client
            // must be committed before the reopen.
            ObjectStore.Instance.Commit();

            TestStore.Use(new XmlObjectStore(file));
            Client read = ClientStore.GetClient(client.UniqueID);
            Assert.Equal("Desk", read.Alias);
            Assert.Equal(client.AmtDevice, read.AmtDevice);
            Assert.Equal(new Credential("admin", "secret"), read.AmtDevice.LoginCredential);
            Assert.True(read.AmtDevice.UseTls);
            Assert.Equal(SystemType.Laptop, read.Type);
            Assert.Equal("Room", read.CustomColumn1Header);
            Assert.Equal("4", read.CustomColumn1Value);

            read.Alias = "Renamed";
            ClientStore.UpdateClient(read);
            Client second = NewClient("pc2.example.com", "Second");
            ClientStore.AddClient(second);
            // This alias differs from the first client's "Renamed" only in case, so the update
            // must fail with the alias message and leave the stored aliases as they were.
            second.Alias = "renamed";
            var taken = Assert.Throws<DuplicateAliasException>(() => ClientStore.UpdateClient(second));
            Assert.Equal(Resources.DuplicateAliasMessage, taken.Message);
            second.Alias = "Spare";
            ClientStore.ClientUpdated += onUpdated;
            ClientStore.UpdateClient(second);
            ClientStore.ClientUpdated -= onUpdated;
            Assert.Equal("Renamed", ClientStore.GetClient(client.UniqueID).Alias);

            ClientStore.ClientRemoved += onRemoved;
            ClientStore.RemoveClient(read);
            ClientStore.ClientRemoved -= onRemoved;
            Assert.Equal(new[] { "Spare" }, ClientStore.GetClients().Select(c => c.Alias));
            Assert.Equal(new[] { 1, 1, 1 }, new[] { added, updated, removed });
        }

        /// <summary>
        /// In the long case the first label has 64 characters, one more than the 63 that DNS
        /// allows. "::1" shows that an IPv6 literal passes.
        /// </summary>
        [Theory]
        [InlineData("", "HostnameRequiredErrorString")]
        [InlineData("pc 1.example.com", "HostnameInvalidCharactersErrorString")]
        [InlineData("-pc1.example.com", "HostnameInvalidFormatErrorString")]
        [InlineData("pc1..example.com", "HostnameInvalidFormatErrorString")]
        [InlineData("a123456789b123456789c123456789d123456789e123456789f123456789ghij.example.com", "HostnameInvalidFormatErrorString")]
        [InlineData("::1", null)]
        [InlineData("pc-1.example.com", null)]
        public void HostnameIsValidated(string host, string errorName)
        {
            Client client = NewClient(host, "Any");
            // The expected text is looked up by name through the resource manager, so it matches
            // the culture of the resources in use. A null name means the host must pass.
            string expected = errorName == null ? null : Resources.ResourceManager.GetString(errorName);

            // The client is valid exactly when no message is expected, and Error and the
            // per-property lookup must give the same message.
            Assert.Equal(expected == null, client.IsValid);
            Assert.Equal(expected, client.Error);
            Assert.Equal(expected, client.GetValidationString("Hostname"));
        }

        [Fact]
        public void PlugInRecordsAndTheirClientDataAreKept()
        {
            string file = TestStore.NewFile();
            TestStore.Use(new XmlObjectStore(file));
            var id = Guid.NewGuid();
            var plugIn = new PlugInData("Remote Power Management", "1.0", "Contoso Systems") { PlugInId = id, PlugInType = OSPlugInType.UIPlugIn };
            // A record whose type is not set defaults to ServicePlugIn.
            Assert.Equal(OSPlugInType.ServicePlugIn, new PlugInData("Other", "1.0", "Contoso Systems").PlugInType);
            // Two signals are needed from the add, update and remove calls. The five-second wait
            // at the end lets the events be raised on another thread.
            var told = new CountdownEvent(2);
            PlugInStore.PluginEventHandler onPlugIn = (s, e) => told.Signal();
            PlugInStore.PluginEvent += onPlugIn;
            PlugInStore.AddPlugIn(plugIn);
            plugIn.Version = "1.1";
            PlugInStore.UpdatePlugIn(plugIn);
            Client client = NewClient("pc3.example.com", "Lab");
            ClientStore.AddClient(client);

            ClientStore.SetPlugInData(client.UniqueID, plugIn.UniqueID, "state one");
            ClientStore.SetPlugInData(0, plugIn.UniqueID, "for every client");
            ClientStore.SetPlugInData(client.UniqueID, plugIn.UniqueID, "état deux");
            // Three sets leave two relationships: the second set for the same client replaced the
            // first, and id 0 kept an entry of its own.
            Assert.Equal(2, ObjectStore.Instance.GetObjectRelationships("Client-PlugIn").Count);
            ObjectStore.Instance.Commit();

            TestStore.Use(new XmlObjectStore(file));
            // After the reload the plug-in is found both by its PlugInId and, on the next line, by
            // its UniqueID.
            PlugInData read = PlugInStore.GetPlugIn(id);
            Assert.Equal(plugIn.UniqueID, read.UniqueID);
            Assert.Equal("1.1", PlugInStore.GetPlugIn(plugIn.UniqueID).Version);
            Assert.Equal(OSPlugInType.UIPlugIn, read.PlugInType);
            Assert.Equal("état deux", ClientStore.GetPlugInData(client.UniqueID, plugIn.UniqueID));
            Assert.Equal("for every client", ClientStore.GetPlugInData(0, plugIn.UniqueID));

            ClientStore.RemovePlugInData(client.UniqueID, plugIn.UniqueID);
            ClientStore.RemovePlugInData(0, plugIn.UniqueID);
            Assert.Null(ClientStore.GetPlugInData(client.UniqueID, plugIn.UniqueID));
            Assert.Null(ClientStore.GetPlugInData(0, plugIn.UniqueID));
            PlugInStore.RemovePlugIn(read);
            Assert.Empty(PlugInStore.GetPlugIns());
            Assert.True(told.Wait(5000));
            PlugInStore.PluginEvent -= onPlugIn;
        }
    }
}
