using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using ObjectDAL;
using RalbeBexCommon.ObjectModel;
using Xunit;

namespace RemotePowerManagement.Tests
{
    /// <summary>
    /// Starts the SQL Server stand-in on the loopback with a new database loaded with ObjectDAL's schema.
    /// </summary>
    public sealed class SqlServerFixture : IDisposable
    {
        readonly Process _server;

        public SqlServerFixture()
        {
            string root = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "..", "..", ".."));
            // A new database file per fixture keeps rows from earlier runs out of these tests.
            string database = Path.Combine(Path.GetTempPath(), "objectdal-" + Guid.NewGuid().ToString("N") + ".db");
            _server = Process.Start(new ProcessStartInfo("mono",
                Path.Combine(root, "stubs", "SqlServer", "bin", "Debug", "SqlServer.exe") + " --port 14331 --database " + database
                + " --load " + Path.Combine(root, "ObjectDAL", "Schema.sql"))
            {
                UseShellExecute = false,
                RedirectStandardOutput = true
            });
            Assert.StartsWith("Loaded", _server.StandardOutput.ReadLine());
            Assert.Contains("listening", _server.StandardOutput.ReadLine());
        }

        public string ConnectionString
        {
            get { return "Data Source=127.0.0.1,14331;Initial Catalog=ObjectDAL;User ID=sa;Password=stand-in"; }
        }

        public void Dispose()
        {
            // Kill, then WaitForExit, so the process has ended before its handle is disposed.
            _server.Kill();
            _server.WaitForExit();
            _server.Dispose();
        }
    }

    /// <summary>
    /// IClassFixture makes xUnit create one SqlServerFixture shared by every test in this class and
    /// dispose it after the last one.
    /// </summary>
    public class SqlStoreTests : IClassFixture<SqlServerFixture>
    {
        readonly SqlStore _store;

        public SqlStoreTests(SqlServerFixture server)
        {
            _store = TestStore.Use(new SqlStore(server.ConnectionString));
        }

        /// <summary>
        /// Two properties let the update test change one, remove the other and add a third.
        /// </summary>
        static BaseObject NewObject(string name, string category)
        {
            var obj = new BaseObject { Name = name, Category = category };
            obj["Colour"] = "red";
            obj["Size"] = "large";
            return obj;
        }

        [Fact]
        public void ObjectsAreAddedReadUpdatedAndRemoved()
        {
            BaseObject obj = NewObject("sql-object", "SqlThings");
            _store.AddObject(obj);
            // AddObject assigns the stored UniqueID to the object passed in.
            Assert.NotEqual(0, obj.UniqueID);

            Assert.Equal("red", _store.GetObject(obj.UniqueID)["Colour"]);
            Assert.Equal(obj.UniqueID, _store.GetObject("sql-object").UniqueID);
            // A missing ID or name gives null, and so does a missing category, unlike
            // XmlObjectStore, which returns an empty collection.
            Assert.Null(_store.GetObject(-1));
            Assert.Null(_store.GetObject("no such object"));
            Assert.Equal("sql-object", _store.GetObjectsFromCategory("SqlThings").Single().Name);
            Assert.Null(_store.GetObjectsFromCategory("no such category"));
            Assert.Contains("SqlThings", _store.GetCategories());

            BaseObject changed = NewObject("sql-object", "SqlThings");
            // Giving the new object the stored UniqueID makes UpdateObject replace that row.
            changed.UniqueID = obj.UniqueID;
            changed["Colour"] = "blue";
            changed.Properties.Remove("Size");
            changed["Weight"] = "light";
            _store.UpdateObject(changed);
            IDataObject read = _store.GetObject(obj.UniqueID);
            Assert.Equal("blue", read["Colour"]);
            Assert.Equal("light", read["Weight"]);
            // The update replaces the whole property set, so Size, which was removed from changed,
            // is gone from the database.
            Assert.False(read.Properties.Contains("Size"));
            BaseObject uncategorised = NewObject("sql-object", null);
            uncategorised.UniqueID = obj.UniqueID;
            // An update with a null category must throw instead of storing the object without a
            // category.
            Assert.ThrowsAny<Exception>(() => _store.UpdateObject(uncategorised));

            BaseObject related = NewObject("sql-related", "SqlThings");
            _store.AddObject(related);
            _store.AddObjectRelationship(new DataObjectRelation { FirstObject = obj, RelatedObject = related, Relationship = "sql-pair", CustomData = "note" });
            // Removing an object also removes its relationships, while the other object in the
            // category stays.
            _store.RemoveObject(obj);
            Assert.Null(_store.GetObject(obj.UniqueID));
            Assert.Empty(_store.GetObjectRelationships("sql-pair"));
            Assert.Equal("sql-related", _store.GetObjectsFromCategory("SqlThings").Single().Name);
        }

        [Fact]
        public void RelationshipsAreAddedReadAndRemoved()
        {
            BaseObject first = NewObject("sql-first", "SqlRelated");
            BaseObject second = NewObject("sql-second", "SqlRelated");
            _store.AddObject(first);
            _store.AddObject(second);
            // A relationship whose first object was never added is refused with ArgumentException.
            Assert.Throws<ArgumentException>(() => _store.AddObjectRelationship(
                new DataObjectRelation { FirstObject = new BaseObject(), RelatedObject = second, Relationship = "sql-link" }));

            _store.AddObjectRelationship(new DataObjectRelation { FirstObject = first, RelatedObject = second, Relationship = "sql-link", CustomData = "linked" });
            // A relationship without a first object is stored and later read back by passing 0 as
            // the first ID.
            _store.AddObjectRelationship(new DataObjectRelation { RelatedObject = second, Relationship = "sql-lone", CustomData = "alone" });

            DataObjectRelation link = _store.GetObjectRelationship(first.UniqueID, second.UniqueID);
            Assert.Equal("linked", link.CustomData);
            Assert.Equal("sql-first", link.FirstObject.Name);
            Assert.Equal("sql-second", link.RelatedObject.Name);
            DataObjectRelation lone = _store.GetObjectRelationship(0, second.UniqueID);
            Assert.Equal("alone", lone.CustomData);
            // The lone relation comes back with a null FirstObject, not an empty object.
            Assert.Null(lone.FirstObject);
            Assert.Equal("linked", _store.GetObjectRelationships("sql-link").Single().CustomData);

            // Removing the linked pair must leave the lone relation on the same related object in
            // place.
            _store.RemoveObjectRelationship(link);
            Assert.Null(_store.GetObjectRelationship(first.UniqueID, second.UniqueID));
            Assert.NotNull(_store.GetObjectRelationship(0, second.UniqueID));
        }

        [Fact]
        public void ClientsAndPlugInDataAreKept()
        {
            // The client's device carries a credential and TLS on, so the read back below checks
            // that all of them survive a store round trip.
            var client = new Client { AmtDevice = new AmtDevice("sql-pc.example.com", new Credential("admin", "secret")), Alias = "SqlDesk" };
            client.AmtDevice.UseTls = true;
            ClientStore.AddClient(client);

            Client read = ClientStore.GetClient(client.UniqueID);
            Assert.Equal("SqlDesk", read.Alias);
            // AmtDevice and Credential are compared with Equals, so the assertions check values,
            // not identity.
            Assert.Equal(client.AmtDevice, read.AmtDevice);
            Assert.Equal(new Credential("admin", "secret"), read.AmtDevice.LoginCredential);

            read.Alias = "SqlRenamed";
            read.AmtDevice.VersionInfo = "11.8";
            ClientStore.UpdateClient(read);
            Client updated = ClientStore.GetClient(client.UniqueID);
            Assert.Equal("SqlRenamed", updated.Alias);
            Assert.Equal("11.8", updated.AmtDevice.VersionInfo);

            var plugIn = new PlugInData("Remote Power Management", "1.0", "Contoso Systems") { PlugInId = Guid.NewGuid() };
            PlugInStore.AddPlugIn(plugIn);
            ClientStore.SetPlugInData(client.UniqueID, plugIn.UniqueID, "first state");
            // A second Set for the same client and plug-in replaces the first value instead of
            // adding another one.
            ClientStore.SetPlugInData(client.UniqueID, plugIn.UniqueID, "second state");
            Assert.Equal("second state", ClientStore.GetPlugInData(client.UniqueID, plugIn.UniqueID));
            // Client ID 0 holds a per-plug-in default that is kept apart from the client's own
            // data.
            ClientStore.SetPlugInData(0, plugIn.UniqueID, "first default");
            ClientStore.SetPlugInData(0, plugIn.UniqueID, "second default");
            Assert.Equal("second default", ClientStore.GetPlugInData(0, plugIn.UniqueID));
            Assert.Equal(plugIn.UniqueID, PlugInStore.GetPlugIn(plugIn.PlugInId).UniqueID);

            // Removing the client deletes its stored object and the plug-in data kept for it.
            ClientStore.RemoveClient(updated);
            Assert.Null(ObjectStore.Instance.GetObject(client.UniqueID));
            Assert.Null(ClientStore.GetPlugInData(client.UniqueID, plugIn.UniqueID));
        }
    }
}
