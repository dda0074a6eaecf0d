/*
 * Runs the PlugInHost example under mono with a waiting time, a notification switch and a system
 * number as arguments, feeds its console an answer, and counts the status and shutdown lines it
 * prints. Each run is a separate process working in its own folder, so files it writes, such as
 * Exceptions.log and UnreliablePlugIns.tokens, land there. Other tests activate the plug-in inside
 * this process through AddInStore and AddInToken to check how it treats state it cannot use, and
 * which requests the pipeline refuses.
 */
using System;
using System.AddIn.Hosting;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.Text.RegularExpressions;
using RalbeBexCommon;
using RemotePowerManagementShared;
using ServicePlugInViews;
using Xunit;

namespace RemotePowerManagement.Tests
{
    /// <summary>
    /// The plug-in run by the host example through the add-in pipeline.
    /// </summary>
    public class PlugInHostTests
    {
        /// <summary>
        /// The build output of the host example, reached by climbing three folders from the test
        /// output; its Pipeline subfolder holds the add-in pipeline.
        /// </summary>
        static readonly string HostFolder = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory,
            "..", "..", "..", "examples", "PlugInHost", "bin", "Debug"));

        /// <summary>
        /// Starts PlugInHost.exe in folder, writes input to its standard input and returns its
        /// standard output followed by its standard error.
        /// </summary>
        static string RunHost(string folder, string input, params string[] args)
        {
            var start = new ProcessStartInfo("mono", Path.Combine(folder, "PlugInHost.exe") + " " + string.Join(" ", args))
            {
                UseShellExecute = false,
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
                WorkingDirectory = folder
            };
            using (Process host = Process.Start(start))
            {
                // Standard error is read asynchronously while standard output is read
                // synchronously, so neither pipe can fill up and stall the host.
                var error = host.StandardError.ReadToEndAsync();
                host.StandardInput.Write(input);
                // Closing standard input marks the end of input, so an empty input string leaves
                // the host's prompt without an answer.
                host.StandardInput.Close();
                string output = host.StandardOutput.ReadToEnd();
                // Waiting at most 90 seconds turns a hung host into a failed assertion instead of
                // a stalled test run.
                Assert.True(host.WaitForExit(90000), "the host did not end");
                return output + error.Result;
            }
        }

        /// <summary>
        /// pattern is a regular expression, so literal parentheses must be escaped, as in the
        /// SOURCE pattern below.
        /// </summary>
        static int Count(string text, string pattern)
        {
            return Regex.Matches(text, pattern).Count;
        }

        [Fact]
        public void UserAnswersYes()
        {
            // The arguments mean a 5 s waiting time, notification on and system 42, as the State
            // line checked next confirms.
            string output = RunHost(HostFolder, "y\n", "5", "on", "42");

            Assert.Contains("State: notification on, waiting time 5 s, system 42", output);
            Assert.Contains("(y/n)", output);
            Assert.Equal(1, Count(output, "Status: GracefulShutdown, system 42"));
            // Exactly one Status line over all the output shows that the answer produced a single
            // status and no second one.
            Assert.Equal(1, Count(output, "Status: "));
            Assert.Equal(1, Count(output, "Shutdown requested: .*, force no,"));
        }

        [Fact]
        public void UserAnswersNo()
        {
            string output = RunHost(HostFolder, "n\n", "5", "on", "7");

            Assert.Equal(1, Count(output, "Status: AbortShutdown, system 7"));
            Assert.Equal(1, Count(output, "Status: "));
            // Answering no must not request a shutdown at all.
            Assert.Equal(0, Count(output, "Shutdown requested"));
        }

        [Fact]
        public void NoAnswerWithinWaitingTime()
        {
            // With a 1 s waiting time and no answer, the wait runs out and the shutdown is forced.
            string output = RunHost(HostFolder, "", "1", "on", "8");

            Assert.Equal(1, Count(output, "Status: ForcedShutdown, system 8"));
            Assert.Equal(1, Count(output, "Status: "));
            Assert.Equal(1, Count(output, "Shutdown requested"));
        }

        [Fact]
        public void NotificationOffShutsDownOnceWithoutPrompt()
        {
            // With notification off, the host never prompts and goes straight to a graceful
            // shutdown.
            string output = RunHost(HostFolder, "", "1", "off", "9");

            Assert.DoesNotContain("(y/n)", output);
            Assert.Equal(1, Count(output, "Status: GracefulShutdown, system 9"));
            Assert.Equal(1, Count(output, "Status: "));
            Assert.Equal(1, Count(output, "Shutdown requested"));
        }

        [Fact]
        public void UnhandledPlugInExceptionIsLoggedAndPlugInMarkedUnreliableOnce()
        {
            // A copy of the host whose plug-in lacks its native library fails on its prompt thread.
            string folder = Path.Combine(Path.GetTempPath(), "PlugInHost-" + Guid.NewGuid().ToString("N"));
            // The whole host tree is copied to a temporary folder, so deleting the native library
            // below leaves the shared build output intact.
            foreach (string file in Directory.GetFiles(HostFolder, "*", SearchOption.AllDirectories))
            {
                // Cutting off HostFolder plus its separator leaves the relative path:
                // "/x/Debug/Pipeline/a.dll" under "/x/Debug" gives "Pipeline/a.dll".
                string target = Path.Combine(folder, file.Substring(HostFolder.Length + 1));
                Directory.CreateDirectory(Path.GetDirectoryName(target));
                File.Copy(file, target);
            }
            File.Delete(Path.Combine(folder, "Pipeline", "AddIns", "RemotePowerManagement", "libwin32stub.so"));

            // Two runs produce two log entries, yet the tokens file must name the plug-in only
            // once.
            RunHost(folder, "", "1", "on", "5");
            RunHost(folder, "", "1", "on", "5");

            string log = File.ReadAllText(Path.Combine(folder, "Exceptions.log"));
            Assert.Equal(2, Count(log, "SOURCE: Remote Power Management Service Plug-In \\(RemotePowerManagement.ServicePlugIn.ServicePlugIn\\)"));
            Assert.Contains("VERSION: 0.8.0", log);
            Assert.Contains("DllNotFoundException", log);

            // The unreliable plug-ins are stored as a BinaryFormatter-serialized List of
            // AddInToken.
            using (FileStream tokensFile = File.OpenRead(Path.Combine(folder, "UnreliablePlugIns.tokens")))
            {
                var tokens = (List<AddInToken>)new BinaryFormatter().Deserialize(tokensFile);
                Assert.Equal("RemotePowerManagement.ServicePlugIn.ServicePlugIn", tokens.Single().AddInFullName);
            }
            Directory.Delete(folder, true);
        }

        [Fact]
        public void PlugInIgnoresMissingOrUnreadableStateAndHoldsItsDefault()
        {
            // Searching the Pipeline folder must find exactly one add-in for the IServicePlugIn
            // view, and activating it in this AppDomain lets the test call it directly.
            AddInToken token = AddInStore.FindAddIns(typeof(IServicePlugIn), Path.Combine(HostFolder, "Pipeline")).Single();
            IServicePlugIn plugIn = token.Activate<IServicePlugIn>(AppDomain.CurrentDomain);
            Assert.Equal(PlugInGuid.Id, plugIn.PlugInId);
            // The controller for the activated plug-in hands back the same token object it was
            // activated from.
            Assert.Same(token, AddInController.GetAddInController(plugIn).Token);

            // Three unusable states follow: null, base64 of bytes that are not a serialized
            // object, and a serialized object of a foreign type.
            plugIn.SetPlugInState(null);
            plugIn.SetPlugInState(new PlugInState { CustomStateInfo = Convert.ToBase64String(new byte[] { 1, 2, 3 }) });
            var stream = new MemoryStream();
            new BinaryFormatter().Serialize(stream, new ForeignState());
            plugIn.SetPlugInState(new PlugInState { CustomStateInfo = Convert.ToBase64String(stream.ToArray()) });
            // Because the plug-in runs in this AppDomain, the static flag would be set if it had
            // deserialized the foreign object.
            Assert.False(ForeignState.Built);

            var state = (RemotePowerManagementState)new BinaryFormatter().Deserialize(
                new MemoryStream(Convert.FromBase64String(plugIn.GetPlugInState().CustomStateInfo)));
            // After the rejected states, the plug-in still reports its default: notification on,
            // with a waiting time and a system ID of 0.
            Assert.True(state.ShowUserShutdownNotification);
            Assert.Equal(0, state.WaitingTime);
            Assert.Equal(0, state.SystemID);
        }

        /// <summary>
        /// A serializable type that is not the plug-in's state, and tells whether a formatter built it.
        /// </summary>
        [Serializable]
        public class ForeignState : IDeserializationCallback
        {
            /// <summary>
            /// Static, so the test can read it after a formatter has built an instance anywhere in
            /// this AppDomain.
            /// </summary>
            public static bool Built;

            public void OnDeserialization(object sender)
            {
                Built = true;
            }
        }

        [Fact]
        public void PipelineRefusesWhatItCannotHost()
        {
            // The host folder itself is not a pipeline root, so searching it throws
            // DirectoryNotFoundException.
            Assert.Throws<DirectoryNotFoundException>(() => AddInStore.FindAddIns(typeof(IServicePlugIn), HostFolder));
            // An unrelated type such as IDisposable has no add-ins in the pipeline, so the search
            // returns an empty result.
            Assert.Empty(AddInStore.FindAddIns(typeof(IDisposable), Path.Combine(HostFolder, "Pipeline")));
            // LogUnhandledExceptions refuses an argument that is just a plain object.
            Assert.Throws<ArgumentException>(() => UnhandledExceptionHelper.LogUnhandledExceptions(new object()));
        }
    }
}
