using System;
using System.AddIn.Contract;
using System.AddIn.Pipeline;

using RalbeBexCommon;

namespace ServiceContracts
{
    /// <summary>
    /// The contract between a service and its service plug-ins.
    /// </summary>
    [AddInContract]
    public interface IServicePlugInContract : IContract
    {
        Guid PlugInId { get; }

        void SetPlugInState(PlugInState stateInfo);

        PlugInState GetPlugInState();

        void EnableNotification(int notificationId, bool enable);

        void ServicePlugInEventAdd(IEventHandlerContract handler);

        void ServicePlugInEventRemove(IEventHandlerContract handler);
    }

    /// <summary>
    /// The contract of a handler of plug-in events.
    /// </summary>
    public interface IEventHandlerContract : IContract
    {
        void Handler(IEventArgsContract args);
    }

    /// <summary>
    /// The contract of the data of a plug-in event.
    /// </summary>
    public interface IEventArgsContract : IContract
    {
        PlugInEventData EventData { get; }

        string CustomPlugInData { get; }
    }
}
