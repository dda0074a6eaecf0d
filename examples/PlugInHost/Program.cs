/*
 * Runs a service's side of the remote power management plug-in from the command line. It takes the
 * first add-in that the Pipeline folder offers for IServicePlugIn and activates it. It then sends
 * a Base64-encoded state and prints the state the plug-in reads back. It prints each event on the
 * event thread, which signals the main thread through two wait handles. The main thread exits once
 * a final reaction has arrived and then either an abort is seen or 15 s pass with no event.
 */
using System;
using System.AddIn.Hosting;
using System.Collections.ObjectModel;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using System.Threading;

using RalbeBexCommon;
using RemotePowerManagementShared;
using ServicePlugInViews;

namespace PlugInHost
{
    /// <summary>
    /// Does a service's part for the remote power management plug-in: finds and activates it in
    /// the pipeline beside this program, hands it a state and prints the events it sends.
    /// Usage: PlugInHost.exe waitingTimeSeconds on|off systemId
    /// </summary>
    public static class Program
    {
        // The plug-in asks for a shutdown 10 s after it reports a shutdown status.
        const int QuietPeriod = 15000;

        /// <summary>
        /// Set by the first final reaction (graceful, abort or forced shutdown) and left signalled,
        /// since it is a ManualResetEvent.
        /// </summary>
        static readonly ManualResetEvent s_finalStatus = new ManualResetEvent(false);
        /// <summary>
        /// Set by every event; each successful wait consumes it, so it measures the time since the
        /// latest event.
        /// </summary>
        static readonly AutoResetEvent s_statusReceived = new AutoResetEvent(false);
        /// <summary>
        /// Written on the event thread before s_finalStatus is set, and read by the main thread
        /// only after that wait returns.
        /// </summary>
        static UserReaction s_lastReaction;

        public static int Main(string[] args)
        {
            int waitingTime, systemId;
            // All three arguments must parse; any mismatch prints the usage and gives exit code 2.
            if (args.Length != 3 || !int.TryParse(args[0], out waitingTime) || (args[1] != "on" && args[1] != "off")
                || !int.TryParse(args[2], out systemId))
            {
                Console.Error.WriteLine("Usage: PlugInHost.exe waitingTimeSeconds on|off systemId");
                return 2;
            }

            string pipeline = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Pipeline");
            Collection<AddInToken> tokens = AddInStore.FindAddIns(typeof(IServicePlugIn), pipeline);
            if (tokens.Count == 0)
            {
                Console.Error.WriteLine("No plug-in found in " + pipeline);
                return 1;
            }
            // Where several plug-ins are found, only the first is used.
            AddInToken token = tokens[0];
            Console.WriteLine("Plug-in: {0} {1} ({2})", token.Name, token.Version, token.Publisher);

            // Activated in this program's own AppDomain, so the plug-in gets no isolation from the
            // host.
            IServicePlugIn plugIn = token.Activate<IServicePlugIn>(AppDomain.CurrentDomain);
            UnhandledExceptionHelper.LogUnhandledExceptions(plugIn);
            // Subscribing before SetPlugInState means no event sent in answer to the state is
            // missed.
            plugIn.ServicePlugInEvent += PlugIn_ServicePlugInEvent;

            var state = new RemotePowerManagementState
            {
                ShowUserShutdownNotification = args[1] == "on",
                WaitingTime = waitingTime,
                SystemID = systemId,
                Timestamp = DateTime.Now
            };
            // The state crosses as a BinaryFormatter stream in Base64, so the plug-in must be able
            // to deserialize RemotePowerManagementState.
            plugIn.SetPlugInState(new PlugInState { Active = true, CustomStateInfo = Encode(state) });

            // Reads the state back through the plug-in and decodes it, showing what the plug-in
            // actually holds.
            var held = (RemotePowerManagementState)Decode(plugIn.GetPlugInState().CustomStateInfo);
            Console.WriteLine("State: notification {0}, waiting time {1} s, system {2}, timestamp {3:s}",
                held.ShowUserShutdownNotification ? "on" : "off", held.WaitingTime, held.SystemID, held.Timestamp);

            s_finalStatus.WaitOne();
            // Each pass waits up to 15 s for another event. For example, after a graceful shutdown
            // status, an event 10 s later restarts the wait, and the program ends 15 s after the
            // last event. An abort ends the loop at once.
            while (s_lastReaction != UserReaction.AbortShutdown && s_statusReceived.WaitOne(QuietPeriod))
            {
            }
            Console.WriteLine("Done.");
            // The plug-in's prompt may still wait for an answer that will not come.
            Environment.Exit(0);
            return 0;
        }

        static void PlugIn_ServicePlugInEvent(object sender, PlugInNotificationEventArgs e)
        {
            // Runs on whatever thread the host adapter invokes it on. The cast throws unless the
            // custom data decodes to a RemotePowerManagementEvent.
            var rpmEvent = (RemotePowerManagementEvent)Decode(e.CustomPlugInData);
            Console.WriteLine("Status: {0}, system {1}, timestamp {2:s}", rpmEvent.UserReaction, rpmEvent.SystemId, rpmEvent.Timestamp);
            if (rpmEvent.UserReaction == UserReaction.GracefulShutdown || rpmEvent.UserReaction == UserReaction.AbortShutdown
                || rpmEvent.UserReaction == UserReaction.ForcedShutdown)
            {
                // Assigned before s_finalStatus.Set, so the main thread sees the final reaction
                // when its wait returns.
                s_lastReaction = rpmEvent.UserReaction;
                s_finalStatus.Set();
            }
            // Every event, final or not, restarts the quiet period.
            s_statusReceived.Set();
        }

        static string Encode(object value)
        {
            var stream = new MemoryStream();
            new BinaryFormatter().Serialize(stream, value);
            return Convert.ToBase64String(stream.ToArray());
        }

        /// <summary>
        /// The inverse of Encode; throws FormatException on input that is not Base64.
        /// </summary>
        static object Decode(string base64)
        {
            return new BinaryFormatter().Deserialize(new MemoryStream(Convert.FromBase64String(base64)));
        }
    }
}
