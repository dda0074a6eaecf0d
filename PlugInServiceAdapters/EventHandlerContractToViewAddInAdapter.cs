/*
 * Turns a host's IEventHandlerContract into an ordinary .NET handler method the add-in can attach
 * to its event; each call wraps the EventArgs for the contract side and passes them on.
 */
using System;

using System.AddIn.Pipeline;

using ServiceContracts;

using RalbeBexCommon;

namespace PlugInServiceAdapters
{
    public class EventHandlerContractToViewAddInAdapter
    {
        IEventHandlerContract _eventHandlerContract;
        ContractHandle _eventHandlerContractHandle;

        public EventHandlerContractToViewAddInAdapter(IEventHandlerContract contract)
        {
            _eventHandlerContract = contract;
            // The ContractHandle keeps a lifetime token on the contract while this adapter lives,
            // so the host side handler is not released early.
            _eventHandlerContractHandle = new ContractHandle(contract);
        }

        public void Handler(object sender, EventArgs args)
        {
            // The sender is not passed across.
            _eventHandlerContract.Handler(new EventArgsViewToContractAddInAdapter(args));
        }

        internal IEventHandlerContract GetSourceContract()
        {
            return _eventHandlerContract;
        }
    }
}
