/*
 * Carries out a remote power-off request inside an add-in host: the host hands in serialized
 * state, the user at the console may be asked to confirm, the outcome goes back through
 * ServicePlugInEvent, and Windows is then shut down through Win32ShutDown. SetPlugInState decodes
 * the state, copies the wait time and alert flag into fields, and starts showShutdownDialog on a
 * new thread. That method starts doPowerControlProcess on a second thread and then blocks on the
 * message box. The two threads share _UserReaction as a plain field: the dialog thread writes the
 * answer and the control loop polls it once a second.
 */
using System;
using System.AddIn;
using System.Threading;
using System.Runtime.InteropServices;

using PlugInServiceViews;
using RalbeBexCommon;
using RemotePowerManagementShared;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.IO;
using System.Windows;

namespace RemotePowerManagement.ServicePlugIn
{
    // AddIn Annoations

    [AddIn("Remote Power Management Service Plug-In", Publisher = "Contoso Systems", Description = "Remote Power Management \"Proof of Concept\" Service Plug-In", Version = "0.8.0")]

    // Classes
    public class ServicePlugIn : IPlugInService
    {
        // Events 
        public event System.EventHandler<PlugInNotificationEventArgs> ServicePlugInEvent;

        private bool _AlertRequired;
        private int _WaitingTime;
        /// <summary>
        /// Written by the dialog thread and polled by the control thread; _AlertRequired and
        /// _WaitingTime are set only in SetPlugInState.
        /// </summary>
        private UserReaction _UserReaction;
        Thread powerControlThread;
        
        public Guid PlugInId
        {
            get { return PlugInGuid.Id; }
        }
        
        /// <summary>
        /// This is the object handed back to the host; after SetPlugInState it is the host's own
        /// instance, which GetPlugInState then refills.
        /// </summary>
        private PlugInState _plugInState = new PlugInState();
        private RemotePowerManagementState _customState = new RemotePowerManagementState();


        // Constructor
        public ServicePlugIn()
        {
            resetState2Default(true);
        }

        /// <summary>
        /// Restores the defaults, alert on and wait 0. With bClear the method also zeroes SystemID
        /// and restamps Timestamp; calls with false after a decision keep the request's id and time
        /// for later GetPlugInState calls.
        /// </summary>
        public void resetState2Default(bool bClear)
        {
            if (_customState == null)
            {
                _customState = new RemotePowerManagementState();
            }
            _customState.ShowUserShutdownNotification = true;
            _customState.WaitingTime = 0;
            if (bClear)
            {
                _customState.SystemID = 0;
                _customState.Timestamp = DateTime.Now;
            }
        }

        // Methods
        // Mandatory implementation
        public void EnableNotification(int notificationId, bool enable)
        {
        }

        public PlugInState GetPlugInState()
        {
            if (_plugInState == null)
            {
                _plugInState = new PlugInState();
            }
            if (_customState == null)
            {
                resetState2Default(true);
            }

            // Writes _customState as Base64 text of its BinaryFormatter bytes, the same encoding
            // SetPlugInState reads, and returns the shared _plugInState rather than a copy.
            BinaryFormatter bf = new BinaryFormatter();
            MemoryStream ms = new MemoryStream();
            bf.Serialize(ms, _customState);
            _plugInState.CustomStateInfo = System.Convert.ToBase64String(ms.ToArray());
            return _plugInState;
        }


        public void SetPlugInState(PlugInState stateInfo)
        {
            // Null or empty state is ignored, so no threads start and the current state stays.
            if (stateInfo == null || String.IsNullOrEmpty(stateInfo.CustomStateInfo))
            {
                return;
            }
            _plugInState = stateInfo;

            // Bad Base64 or a stream naming any type other than RemotePowerManagementState throws
            // here. The catch then returns with _customState unchanged and no dialog, though
            // _plugInState already holds the new object.
            try
            {
                BinaryFormatter bf = new BinaryFormatter();
                bf.Binder = new StateBinder();
                MemoryStream ms = new MemoryStream(Convert.FromBase64String(_plugInState.CustomStateInfo));
                _customState = (RemotePowerManagementState)bf.Deserialize(ms);
            }
            catch (Exception )
            {
                return;
            }

            // Copied into fields because the two threads started below read these values, and a
            // later call may replace _customState.
            _WaitingTime = _customState.WaitingTime;
            _AlertRequired = _customState.ShowUserShutdownNotification;


            // Runs on its own thread so the host's call returns without waiting for the user.
            Thread newdialogThread = new Thread(new ThreadStart(this.showShutdownDialog));
            newdialogThread.Start();
        }

        
        /// <summary>
        /// Polls _UserReaction about once a second for up to _WaitingTime rounds. With WaitingTime
        /// 5 and no click, there are five rounds of 1 s while wTime falls from 5 to 0; the loop
        /// then ends and the NoResponse block forces the shutdown. With WaitingTime 0 the do-while
        /// still runs one round before reaching that block.
        /// </summary>
        private void doPowerControlProcess(Object parameter)
        {
            int wTime = _WaitingTime;
            RemotePowerManagementEvent rpmEventObj = new RemotePowerManagementEvent();
            rpmEventObj.UserReaction = UserReaction.WaitingforResponse;
            rpmEventObj.SystemId = 0;
            rpmEventObj.Timestamp = DateTime.Now;

            do
            {
                // With no alert there is no dialog, so shutdown proceeds at once. Setting
                // _UserReaction to GracefulShutdown here keeps the NoResponse block after the loop
                // from shutting down a second time.
                if (_AlertRequired == false)
                {
                    rpmEventObj.UserReaction = UserReaction.GracefulShutdown;
                    rpmEventObj.SystemId = _customState.SystemID;
                    rpmEventObj.Timestamp = _customState.Timestamp; 
                    ServicePlugInEventArgs args = new ServicePlugInEventArgs("responseStatus", rpmEventObj);
                    args.EventData.NotificationId = 0;
                    args.EventData.PlugInId = PlugInId;
                    // Send the status to the client plugin
                    if (ServicePlugInEvent != null)
                    {
                        ServicePlugInEvent(this, args);
                    }
                    // The event is raised before this pause and the shutdown call, so listeners
                    // receive the outcome first.
                    Thread.Sleep(10000);

                    resetState2Default(false);
                    Win32ShutDown.Do();
                    _UserReaction = UserReaction.GracefulShutdown;
                    // After the decrement below this becomes -2, which fails wTime > 0 and ends
                    // the loop.
                    wTime = -1;
                }

                // _UserReaction stays UserWantToShutdown after this branch, so the NoResponse
                // block after the loop is skipped.
                if (_UserReaction == UserReaction.UserWantToShutdown)
                {
                    rpmEventObj.UserReaction = UserReaction.GracefulShutdown;
                    rpmEventObj.SystemId = _customState.SystemID;
                    rpmEventObj.Timestamp = _customState.Timestamp;
                    ServicePlugInEventArgs args = new ServicePlugInEventArgs("responseStatus", rpmEventObj);
                    args.EventData.NotificationId = 0;
                    args.EventData.PlugInId = PlugInId;
                    // Send the status to the client plugin
                    if (ServicePlugInEvent != null)
                    {
                        ServicePlugInEvent(this, args);
                    }
                    Thread.Sleep(10000);

                    resetState2Default(false);
                    Win32ShutDown.Do();
                    wTime = -1;
                }
                else if (_UserReaction == UserReaction.UserWantToNotShutdown)
                {
                    // Declining reports AbortShutdown and restores the defaults but calls no
                    // shutdown.
                    rpmEventObj.UserReaction = UserReaction.AbortShutdown;
                    rpmEventObj.SystemId = _customState.SystemID;
                    rpmEventObj.Timestamp = _customState.Timestamp;
                    ServicePlugInEventArgs args = new ServicePlugInEventArgs("responseStatus", rpmEventObj);
                    args.EventData.NotificationId = 0;
                    args.EventData.PlugInId = PlugInId;
                    // Send the status to the client plugin
                    if (ServicePlugInEvent != null)
                    {
                        ServicePlugInEvent(this, args);
                    }

                    resetState2Default(false);
                    wTime = -1;
                }

                Thread.Sleep(1000);
                wTime--;
            } while (wTime > 0);

            // Still NoResponse only when the wait ran out before the dialog thread set any answer.
            if (_UserReaction == UserReaction.NoResponse)
            {
                rpmEventObj.UserReaction = UserReaction.ForcedShutdown;
                rpmEventObj.SystemId = _customState.SystemID;
                rpmEventObj.Timestamp = _customState.Timestamp;
                ServicePlugInEventArgs args = new ServicePlugInEventArgs("responseStatus", rpmEventObj);
                args.EventData.NotificationId = 0;
                args.EventData.PlugInId = PlugInId;
                // Send the status to the client plugin
                if (ServicePlugInEvent != null)
                {
                    ServicePlugInEvent(this, args);
                }
                Thread.Sleep(10000);

                resetState2Default(false);
                Win32ShutDown.Do();
            }
        }

        // Lets the formatter build the plug-in's own state type alone from the state a host hands in
        private sealed class StateBinder : SerializationBinder
        {
            /// <summary>
            /// Only the full name of RemotePowerManagementState is accepted, whatever the assembly
            /// name. Any other name throws, which fails Deserialize and is caught in
            /// SetPlugInState.
            /// </summary>
            public override Type BindToType(string assemblyName, string typeName)
            {
                if (typeName != typeof(RemotePowerManagementState).FullName)
                {
                    throw new SerializationException(typeName);
                }
                return typeof(RemotePowerManagementState);
            }
        }

        private void showShutdownDialog()
        {
            // Set before the control thread starts, so its loop never sees the previous request's
            // answer.
            _UserReaction = UserReaction.NoResponse;
            powerControlThread = new Thread(doPowerControlProcess);
            powerControlThread.Priority = ThreadPriority.Normal;
            powerControlThread.Start(this);

            if (_AlertRequired)
            {
                MessageBoxResult result = MessageBox.Show(RemotePowerManagement.ServicePlugIn.Properties.Resources.MESSAGE_SHUT_DOWN_TITLE, RemotePowerManagement.ServicePlugIn.Properties.Resources.MESSAGE_SHUT_DOWN_MSG,MessageBoxButtons.YesNo);
                // Yes maps to UserWantToShutdown and every other result to UserWantToNotShutdown.
                if (result == MessageBoxResult.Yes)
                    _UserReaction = UserReaction.UserWantToShutdown;
                else
                    _UserReaction = UserReaction.UserWantToNotShutdown;
           }
        }
    }
}
