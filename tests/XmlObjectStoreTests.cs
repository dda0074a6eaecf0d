/*
 * Tests the XML-file object store, which holds objects, categories and relationships in memory,
 * writes them with Commit, and reads them back through a new XmlObjectStore over the same file.
 * Each store is installed as ObjectStore.Instance through TestStore.Use before it is used, and
 * after a reload ObjectStore.NextID is one past the highest stored ID. Further tests round-trip
 * objects through BinaryFormatter and XmlSerializer, empty a store completely, and edit the
 * written file to check which edits still load and which are refused without the named assembly
 * being loaded.
 */
using System;
using System.IO;
using System.Linq;
using System.Runtime.Serialization.Formatters.Binary;
using System.Text;
using System.Xml.Serialization;
using ObjectDAL;
using Xunit;

namespace RemotePowerManagement.Tests
{
    public class XmlObjectStoreTests
    {
        [Fact]
        public void ObjectsAndRelationsSurviveCommitAndReload()
        {
            string file = TestStore.NewFile();
            XmlObjectStore store = TestStore.Use(new XmlObjectStore(file));
            var first = new BaseObject { Name = "first", Category = "Things" };
            first["Colour"] = "red";
            // A property whose value is null must survive Commit and a reload.
            first["Note"] = null;
            // Non-ASCII Data checks that the text comes back unchanged after the file is written
            // and read again.
            var second = new BaseObject { Name = "second", Category = "Things", Data = "Grüße" };
            var other = new BaseObject { Name = "other", Category = "Others" };
            store.AddObject(first);
            store.AddObject(second);
            store.AddObject(other);
            store.AddObjectRelationship(new DataObjectRelation { FirstObject = first, RelatedObject = second, Relationship = "pair", CustomData = "note" });
            store.AddObjectRelationship(new DataObjectRelation { RelatedObject = other, Relationship = "lone", CustomData = "solo" });
            store.AddObjectRelationship(new DataObjectRelation { FirstObject = other, RelatedObject = first, Relationship = "also" });

            // Before a reload, the store hands back the very instances that were added.
            Assert.Same(second, store.GetObject(second.UniqueID));
            Assert.Same(other, store.GetObject("other"));
            Assert.Null(store.GetObject("none"));
            // Categories come back as Others, then Things, although Things was added first.
            Assert.Equal(new[] { "Others", "Things" }, store.GetCategories());
            // "things" matches the category "Things", so the category lookup ignores case.
            Assert.Equal(new IDataObject[] { first, second }, store.GetObjectsFromCategory("things"));
            // A missing category gives an empty collection, where SqlStore gives null.
            Assert.Empty(store.GetObjectsFromCategory("none"));

            // The update is a separate object with the same UniqueID, and its values are copied
            // onto the instance the store holds, so first itself shows blue.
            var changed = new BaseObject { UniqueID = first.UniqueID, Name = "first", Category = "Things" };
            changed["Colour"] = "blue";
            store.UpdateObject(changed);
            Assert.Equal("blue", first["Colour"]);
            store.Commit();

            XmlObjectStore reread = TestStore.Use(new XmlObjectStore(file));
            // other was added last and holds the highest ID, so after a reload NextID is one more;
            // for example, if other has ID 3, NextID is 4.
            Assert.Equal(other.UniqueID + 1, ObjectStore.NextID);
            IDataObject firstRead = reread.GetObject("first");
            Assert.Equal(first.UniqueID, firstRead.UniqueID);
            Assert.Equal("blue", firstRead["Colour"]);
            Assert.Equal(second.UniqueID, reread.GetObject("second").UniqueID);
            Assert.Equal("Grüße", reread.GetObject("second").Data);

            DataObjectRelation pair = reread.GetObjectRelationship(first.UniqueID, second.UniqueID);
            Assert.Equal("note", pair.CustomData);
            Assert.Equal("first", pair.FirstObject.Name);
            // The relation stored without a first object is looked up with 0 as the first ID.
            DataObjectRelation lone = reread.GetObjectRelationship(0, other.UniqueID);
            Assert.Null(lone.FirstObject);
            Assert.Equal("solo", lone.CustomData);
            Assert.Equal("pair", reread.GetObjectRelationships("pair").Single().Relationship);

            // Removing first drops both "pair", where it is the first object, and "also", where it
            // is the related object.
            reread.RemoveObject(reread.GetObject(first.UniqueID));
            Assert.Null(reread.GetObject(first.UniqueID));
            Assert.Empty(reread.GetObjectRelationships("pair"));
            Assert.Empty(reread.GetObjectRelationships("also"));
            reread.RemoveObjectRelationship(lone);
            Assert.Empty(reread.GetObjectRelationships("lone"));
            reread.RemoveObject(reread.GetObject(other.UniqueID));
            // Once other is removed, Others has no objects left and disappears from the category
            // list.
            Assert.Equal(new[] { "Things" }, reread.GetCategories());
        }

        [Fact]
        public void ObjectsSurviveBinaryAndSerializerRoundTrips()
        {
            var obj = new BaseObject { Name = "counted", Category = "Things", Data = 5 };
            obj["Colour"] = "red";
            // Clone keeps a non-string Data value such as the number 5.
            Assert.Equal(5, ((BaseObject)obj.Clone()).Data);

            var database = new Database
            {
                Objects = new BaseObjectCollection { obj },
                Relations = new DataObjectRelationCollection { new DataObjectRelation { RelatedObject = obj, Relationship = "lone", CustomData = 7 } }
            };
            var formatter = new BinaryFormatter();
            var stream = new MemoryStream();
            formatter.Serialize(stream, database);
            // The stream must be rewound before it is deserialized, or the read would start at the
            // end.
            stream.Position = 0;
            var copy = (Database)formatter.Deserialize(stream);
            Assert.Equal("red", copy.Objects.Single()["Colour"]);
            Assert.Equal(7, copy.Relations.Single().CustomData);
            // The relation's object comes back with its name, so the copy keeps both the
            // collection and the object the relation refers to.
            Assert.Equal("counted", copy.Relations.Single().RelatedObject.Name);

            var serializer = new XmlSerializer(typeof(BaseObjectCollection));
            // Both a one-item and an empty collection must survive XmlSerializer unchanged.
            foreach (BaseObjectCollection objects in new[] { new BaseObjectCollection { obj }, new BaseObjectCollection() })
            {
                var writer = new StringWriter();
                serializer.Serialize(writer, objects);
                var read = (BaseObjectCollection)serializer.Deserialize(new StringReader(writer.ToString()));
                Assert.Equal(objects.Select(o => o.Name), read.Select(o => o.Name));
            }
        }

        [Fact]
        public void RemovingEveryObjectLeavesAStoreThatReloads()
        {
            string file = TestStore.NewFile();
            XmlObjectStore store = TestStore.Use(new XmlObjectStore(file));
            var upper = new BaseObject { Name = "upper", Category = "Things" };
            // The two categories differ only in case, so the lookup for "things" below would match
            // either of them.
            var lower = new BaseObject { Name = "lower", Category = "things" };
            store.AddObject(upper);
            store.AddObject(lower);
            store.RemoveObject(upper);
            store.RemoveObject(lower);
            Assert.Empty(store.GetCategories());
            Assert.Empty(store.GetObjectsFromCategory("things"));
            store.Commit();

            // A committed store with no objects must still load from its file.
            Assert.Empty(TestStore.Use(new XmlObjectStore(file)).GetCategories());
        }

        [Fact]
        public void StoreFileEditedElsewhereIsReadOrRefusedWithoutLoadingWhatItNames()
        {
            string file = TestStore.NewFile();
            XmlObjectStore store = TestStore.Use(new XmlObjectStore(file));
            var obj = new BaseObject { Name = "edited", Category = "Things", Data = "plain" };
            store.AddObject(obj);
            store.AddObject(new BaseObject { Name = "empty", Category = "Things" });
            store.AddObjectRelationship(new DataObjectRelation { RelatedObject = obj, Relationship = "lone", CustomData = "solo" });
            store.Commit();
            string written = File.ReadAllText(file);

            // Two edits: the empty Properties element is written out as an opening and closing
            // tag, and the base64 of "plain" in Data is replaced by text that is not base64.
            File.WriteAllText(file, written.Replace("<Properties />", "<Properties></Properties>")
                .Replace("<Data>" + Convert.ToBase64String(Encoding.UTF8.GetBytes("plain")) + "</Data>", "<Data>not base64!</Data>"));
            XmlObjectStore edited = TestStore.Use(new XmlObjectStore(file));
            // Data that is not base64 is read back as the plain string it contains.
            Assert.Equal("not base64!", edited.GetObject("edited").Data);
            Assert.Equal("solo", edited.GetObjectRelationship(0, obj.UniqueID).CustomData);

            // The path of another assembly, which the edits below name where the file expects an
            // assembly.
            string elsewhere = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "..", "..", "..", "examples", "ClientRegistry", "bin", "Debug", "ClientRegistry.exe");
            string mscorlib = typeof(string).Assembly.Location;
            // Each of the three edits below names that assembly in a different place, and each one
            // must make loading the store throw.
            File.WriteAllText(file, written.Replace("AssemblyName=\"" + mscorlib + "\"", "AssemblyName=\"" + elsewhere + "\""));
            Assert.ThrowsAny<Exception>(() => new XmlObjectStore(file));
            File.WriteAllText(file, written.Replace("<AssemblyName>" + typeof(BaseObject).Assembly.Location, "<AssemblyName>" + elsewhere));
            Assert.ThrowsAny<Exception>(() => new XmlObjectStore(file));
            File.WriteAllText(file, written.Replace("<Properties />", "<Properties><Thing AutoSerialize=\"true\" AssemblyName=\"" + elsewhere + "\" ClassName=\"Thing\"><Thing /></Thing></Properties>"));
            Assert.ThrowsAny<Exception>(() => new XmlObjectStore(file));
            // None of the refused files may have loaded ClientRegistry into this AppDomain.
            Assert.DoesNotContain(AppDomain.CurrentDomain.GetAssemblies(), a => a.GetName().Name == "ClientRegistry");
        }
    }
}
