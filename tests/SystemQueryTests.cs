using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using ObjectDAL;
using RalbeBexCommon;
using RalbeBexCommon.ObjectModel;
using RalbeBexCommon.Properties;
using Xunit;

namespace RemotePowerManagement.Tests
{
    /// <summary>
    /// The AMT firmware query against the device stand-in, started on this machine's loopback.
    /// </summary>
    public class SystemQueryTests : IDisposable
    {
        readonly Process _device;

        public SystemQueryTests()
        {
            string device = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory,
                "..", "..", "..", "stubs", "AmtDevice", "bin", "Debug", "AmtDevice.exe"));
            _device = Process.Start(new ProcessStartInfo("mono", device + " 11.8 admin P@ssw0rd")
            {
                UseShellExecute = false,
                RedirectStandardOutput = true
            });
            Assert.Contains("listening", _device.StandardOutput.ReadLine());
        }

        public void Dispose()
        {
            _device.Kill();
            _device.WaitForExit();
            _device.Dispose();
        }

        /// <summary>
        /// Stores a client for localhost, commits the store to file, and returns the copy read back
        /// through ClientStore, so the test works on what the store actually holds.
        /// </summary>
        static Client StoredClient(string file, string password)
        {
            TestStore.Use(new XmlObjectStore(file));
            var client = new Client { AmtDevice = new AmtDevice("localhost", new Credential("admin", password)), Alias = "Device" };
            ClientStore.AddClient(client);
            ObjectStore.Instance.Commit();
            return ClientStore.GetClient(client.UniqueID);
        }

        [Fact]
        public void VersionIsReadFromTheDeviceOrUnknown()
        {
            Client client = StoredClient(TestStore.NewFile(), "P@ssw0rd");
            Assert.Equal("11.8", new SystemQuery(client).GetAMTFirmwareVersion());

            // A failed query returns Resources.AmtFirmwareVersionUnknown instead of throwing.
            client.AmtDevice.LoginCredential.Password = "wrong";
            Assert.Equal(Resources.AmtFirmwareVersionUnknown, new SystemQuery(client).GetAMTFirmwareVersion());

            client.AmtDevice.LoginCredential.Password = "P@ssw0rd";
            client.AmtDevice.UseTls = true;
            Assert.Equal(Resources.AmtFirmwareVersionUnknown, new SystemQuery(client).GetAMTFirmwareVersion());
        }

        /// <summary>
        /// With save true, the version 11.8 must end up in the store file; with save false,
        /// VersionInfo must stay as empty as it was when the client was stored.
        /// </summary>
        [Theory]
        [InlineData(true, "11.8")]
        [InlineData(false, "")]
        public void BackgroundQueryRaisesItsEventsAndStoresTheVersionWhenAsked(bool save, string stored)
        {
            string file = TestStore.NewFile();
            Client client = StoredClient(file, "P@ssw0rd");
            var query = new SystemQuery(client);
            var started = new ManualResetEvent(false);
            var completed = new ManualResetEvent(false);
            string reported = null;
            query.SystemQueryStartedEvent += (s, e) => started.Set();
            // The completed handler records the reported version before signalling, so the
            // assertion below reads a value that has been set.
            query.SystemQueryCompletedEvent += (s, e) => { reported = e.AMTFirmwareVersion; completed.Set(); };

            query.BeginGetAMTFirmwareVersion(save);

            // Each event gets 10 seconds, after which the test fails instead of hanging.
            Assert.True(started.WaitOne(10000));
            Assert.True(completed.WaitOne(10000));
            Assert.Equal("11.8", reported);
            // The save can finish after the completed event, so the stored value is polled up to
            // 50 times at 100 ms, about 5 seconds in all.
            for (int i = 0; i < 50 && ClientStore.GetClient(client.UniqueID).AmtDevice.VersionInfo != stored; i++)
            {
                Thread.Sleep(100);
            }
            // The extra pause gives the save time to finish writing before the file is read again.
            Thread.Sleep(200);
            // Reloading from the file checks what was committed to disk, not just what was held in
            // memory.
            TestStore.Use(new XmlObjectStore(file));
            Assert.Equal(stored, ClientStore.GetClient(client.UniqueID).AmtDevice.VersionInfo);
        }
    }
}
