/*
 * Exercises the static LogStore by adding messages, filtering them through Query and clearing
 * them, and then runs the ClientRegistry example as a separate mono process that prints the log
 * this process wrote. LogStore is shared static state, so each test clears it before it starts and
 * the second test clears it again when it finishes. Query takes a start date, an end date, a
 * message type, a source, a client alias and a maximum count, in that order. A null argument means
 * no filter on that field.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using RalbeBexCommon.Logging;
using RalbeBexCommon.ObjectModel;
using Xunit;

namespace RemotePowerManagement.Tests
{
    public class LogStoreTests
    {
        [Fact]
        public void LogsAreAddedQueriedAndCleared()
        {
            LogStore.ClearLogs();
            // A null message is refused with ArgumentNullException before anything is stored.
            Assert.Throws<ArgumentNullException>(() => LogStore.Add(null));
            var client = new Client { AmtDevice = new AmtDevice("pc7.example.com"), Alias = "Seven" };
            LogStore.Add(new LogMessage("first", LogMessageType.Error, client));
            // LogMessageRecevied is a second way in, and its message must land in the same store
            // as the one given to Add.
            LogStore.LogMessageRecevied(new LogMessage("second", LogMessageType.Warning));
            int total;

            Assert.Equal("first", LogStore.Query(null, null, LogMessageType.Error, null, null, null, out total).Single().LogMessageString);
            // The lower-case "seven" finds the client whose alias is "Seven", so the alias filter
            // ignores case.
            Assert.Equal("first", LogStore.Query(null, null, null, null, "seven", null, out total).Single().LogMessageString);
            // Both messages carry the AppDomain's friendly name as their source, including the one
            // without a client.
            Assert.Equal(2, LogStore.Query(null, null, null, AppDomain.CurrentDomain.FriendlyName, null, null, out total).Count);
            Assert.Empty(LogStore.Query(null, null, null, "no such source", null, null, out total));
            // Using today as both the start and the end date still matches messages written today,
            // so the end date covers the whole day.
            Assert.Equal(2, LogStore.Query(DateTime.Today, DateTime.Today, null, null, null, null, out total).Count);
            Assert.Empty(LogStore.Query(DateTime.Today.AddDays(1), null, null, null, null, null, out total));
            Assert.Empty(LogStore.Query(null, DateTime.Today.AddDays(-1), null, null, null, null, out total));
            // A limit of 1 returns one message, while total still reports both matches (2), as the
            // next assertion shows.
            Assert.Single(LogStore.Query(null, null, null, null, null, 1, out total));
            Assert.Equal(2, total);
            Assert.Equal(2, LogStore.AllLogs.Count);

            LogStore.ClearLogs();
            Assert.Empty(LogStore.AllLogs);
            // Clearing must also leave no LogMessages.txt behind, not just empty the in-memory
            // list.
            Assert.False(File.Exists("LogMessages.txt"));
        }

        [Fact]
        public void ExampleAddsAClientAndReadsBackTheLogOfAnotherProcess()
        {
            LogStore.ClearLogs();
            // The '|' and '^' characters check that the text reaches the other process unchanged
            // after it is written and read back.
            LogStore.Add(new LogMessage("hello | world ^ caret", LogMessageType.Information));
            // The example's path climbs three folders from the test output to the repository root.
            string example = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory,
                "..", "..", "..", "examples", "ClientRegistry", "bin", "Debug", "ClientRegistry.exe"));
            string file = TestStore.NewFile();
            // The arguments are the store file, the host name, the alias, the user name and the
            // password for the new client.
            var start = new ProcessStartInfo("mono", example + " " + file + " pc9.example.com Nine admin secret")
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
                WorkingDirectory = Environment.CurrentDirectory
            };
            string output;
            using (Process process = Process.Start(start))
            {
                // All output is read before WaitForExit, so the child cannot block on a full
                // output pipe while the test waits for it.
                output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                Assert.Equal(0, process.ExitCode);
            }

            // The tab-separated line holds 1, the alias and the host name of the client the
            // example added.
            Assert.Contains("1\tNine\tpc9.example.com", output);
            Assert.Contains("Information : hello | world ^ caret", output);
            // The example logs its own add under the client's alias, after the message written by
            // this process.
            Assert.Contains("Information Nine: Added client Nine (pc9.example.com)", output);
            Assert.Contains("Nine", File.ReadAllText(file));
            LogStore.ClearLogs();
        }
    }
}
