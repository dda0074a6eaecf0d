// Stand-in for the framework's System.AddIn (Managed Add-in Framework), which Mono lacks.
// Only the members this project uses are here. Add-ins are activated in the host's own
// AppDomain: there is no isolation boundary, contracts are called directly.
using System;

namespace System.AddIn
{
    /// <summary>Marks an add-in and gives the details its token carries.</summary>
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class AddInAttribute : Attribute
    {
        public AddInAttribute(string name)
        {
            Name = name;
        }

        public string Name { get; private set; }
        public string Publisher { get; set; }
        public string Version { get; set; }
        public string Description { get; set; }
    }
}

namespace System.AddIn.Contract
{
    /// <summary>The base of every contract between host and add-in.</summary>
    public interface IContract
    {
    }
}

namespace System.AddIn.Pipeline
{
    using System.AddIn.Contract;

    /// <summary>Marks a contract interface.</summary>
    [AttributeUsage(AttributeTargets.Interface)]
    public sealed class AddInContractAttribute : Attribute
    {
    }

    /// <summary>Marks the add-in side view that add-ins implement.</summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Interface)]
    public sealed class AddInBaseAttribute : Attribute
    {
    }

    /// <summary>Marks an add-in side adapter: it takes an add-in view and implements a contract.</summary>
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class AddInAdapterAttribute : Attribute
    {
    }

    /// <summary>Marks a host side adapter: it takes a contract and implements a host view.</summary>
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class HostAdapterAttribute : Attribute
    {
    }

    /// <summary>Base class of contract implementations.</summary>
    public class ContractBase : MarshalByRefObject, IContract
    {
    }

    /// <summary>Keeps a contract alive while an adapter holds it.</summary>
    public class ContractHandle
    {
        readonly IContract _contract;

        public ContractHandle(IContract contract)
        {
            if (contract == null)
            {
                throw new ArgumentNullException("contract");
            }
            _contract = contract;
        }
    }
}
