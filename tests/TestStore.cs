using System;
using System.IO;
using System.Reflection;
using ObjectDAL;

namespace RemotePowerManagement.Tests
{
    /// <summary>
    /// Points ObjectStore.Instance at a store of a test's own; the library lets a process set it once.
    /// </summary>
    static class TestStore
    {
        public static string NewFile()
        {
            return Path.Combine(Path.GetTempPath(), "store-" + Guid.NewGuid().ToString("N") + ".xml");
        }

        public static T Use<T>(T store) where T : IObjectStore
        {
            typeof(ObjectStore).GetField("_ObjectStoreInstance", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, store);
            return store;
        }
    }
}
