using System;
using System.AddIn.Pipeline;

using RalbeBexCommon;

namespace PlugInServiceViews
{
    /// <summary>
    /// The add-in side view that service plug-ins implement.
    /// </summary>
    [AddInBase]
    public interface IPlugInService
    {
        Guid PlugInId { get; }

        void SetPlugInState(PlugInState stateInfo);

        PlugInState GetPlugInState();

        void EnableNotification(int notificationId, bool enable);

        event EventHandler<PlugInNotificationEventArgs> ServicePlugInEvent;
    }
}
