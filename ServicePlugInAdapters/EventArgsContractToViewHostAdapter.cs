using System.AddIn.Pipeline;
using RalbeBexCommon;
using ServiceContracts;

namespace ServicePlugInAdapters
{
    /// <summary>
    /// This class converts the IEventArgsContract type on the Contract side
    /// to PlugInNotificationEventArgs on the View side. It also prevents the underlying 
    /// contract object from being released by holding a ContractHandle to it.
    /// </summary>
    public class EventArgsContractToViewHostAdapter : PlugInNotificationEventArgs
    {
        private IEventArgsContract _contract;
        private ContractHandle _handle;

        public override PlugInEventData EventData
        {
            get
            {
                return _contract.EventData;
            }
        }

        public override string CustomPlugInData
        {
            get
            {
                return _contract.CustomPlugInData;
            }
        }

        public EventArgsContractToViewHostAdapter(IEventArgsContract contract)
        {
            _contract = contract;
            _handle = new ContractHandle(contract);
        }
    }
}
