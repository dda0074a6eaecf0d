using System;

using System.AddIn.Pipeline;

using ServiceContracts;

using RalbeBexCommon;

namespace PlugInServiceAdapters
{
    public class EventHandlerContractToViewHostAdapter
    {
        IEventHandlerContract _eventHandlerContract;
        ContractHandle _eventHandlerContractHandle;

        public EventHandlerContractToViewHostAdapter(IEventHandlerContract contract)
        {
            _eventHandlerContract = contract;
            _eventHandlerContractHandle = new ContractHandle(contract);
        }

        public void Handler(object sender, EventArgs args)
        {
            _eventHandlerContract.Handler(new EventArgsViewToContractHostAdapter(args));
        }

        internal IEventHandlerContract GetSourceContract()
        {
            return _eventHandlerContract;
        }
    }
}
