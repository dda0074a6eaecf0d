using System.Linq;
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
            var second = new BaseObject { Name = "second", Category = "Things" };
            var other = new BaseObject { Name = "other", Category = "Others" };
            store.AddObject(first);
            store.AddObject(second);
            store.AddObject(other);
            store.AddObjectRelationship(new DataObjectRelation { FirstObject = first, RelatedObject = second, Relationship = "pair", CustomData = "note" });
            store.AddObjectRelationship(new DataObjectRelation { RelatedObject = other, Relationship = "lone", CustomData = "solo" });

            Assert.Same(second, store.GetObject(second.UniqueID));
            Assert.Same(other, store.GetObject("other"));
            Assert.Null(store.GetObject("none"));
            Assert.Equal(new[] { "Others", "Things" }, store.GetCategories());
            Assert.Equal(new IDataObject[] { first, second }, store.GetObjectsFromCategory("things"));
            Assert.Empty(store.GetObjectsFromCategory("none"));

            var changed = new BaseObject { UniqueID = first.UniqueID, Name = "first", Category = "Things" };
            changed["Colour"] = "blue";
            store.UpdateObject(changed);
            Assert.Equal("blue", first["Colour"]);
            store.Commit();

            XmlObjectStore reread = TestStore.Use(new XmlObjectStore(file));
            Assert.Equal(other.UniqueID + 1, ObjectStore.NextID);
            IDataObject firstRead = reread.GetObject("first");
            Assert.Equal(first.UniqueID, firstRead.UniqueID);
            Assert.Equal("blue", firstRead["Colour"]);
            Assert.Equal(second.UniqueID, reread.GetObject("second").UniqueID);

            DataObjectRelation pair = reread.GetObjectRelationship(first.UniqueID, second.UniqueID);
            Assert.Equal("note", pair.CustomData);
            Assert.Equal("first", pair.FirstObject.Name);
            DataObjectRelation lone = reread.GetObjectRelationship(0, other.UniqueID);
            Assert.Null(lone.FirstObject);
            Assert.Equal("solo", lone.CustomData);
            Assert.Equal("pair", reread.GetObjectRelationships("pair").Single().Relationship);

            reread.RemoveObject(reread.GetObject(first.UniqueID));
            Assert.Null(reread.GetObject(first.UniqueID));
            Assert.Empty(reread.GetObjectRelationships("pair"));
            reread.RemoveObjectRelationship(lone);
            Assert.Empty(reread.GetObjectRelationships("lone"));
            reread.RemoveObject(reread.GetObject(other.UniqueID));
            Assert.Equal(new[] { "Things" }, reread.GetCategories());
        }
    }
}
