using System;

using RalbeBexCommon;

namespace ServicePlugInViews
{
    /// <summary>
    /// The host side view through which the service uses a service plug-in.
    /// </summary>
    public interface IServicePlugIn
    {
        Guid PlugInId { get; }

        void SetPlugInState(PlugInState stateInfo);

        PlugInState GetPlugInState();

        void EnableNotification(int notificationId, bool enable);

        event EventHandler<PlugInNotificationEventArgs> ServicePlugInEvent;
    }
}
